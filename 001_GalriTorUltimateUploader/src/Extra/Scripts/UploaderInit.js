/*
 * UploaderInit.js: the client side of UltimateUploader.
 * Render includes this file once per control and starts each control with $('#<ID>').uploader({...callbacks...}).
 * The control's settings come from the ";s=" entries of the <style> block inside <ID>_dropZoneDiv; the files go to
 * UploadHandler in chunks (see UploadHandler.ProcessRequest for the query string it reads).
 */
(function ($) {
    // Included once per control: a second load keeps the first definition and the uploads it runs.
    if ($.fn.uploader) {
        return;
    }

    // Render writes an entry only for a value that differs from the property's DefaultValue (or, with none, for a
    // value that is set): a setting with no entry in the style block has this value.
    var DEFAULTS = {
        UploadHandler: 'Upload.ashx', FileTypesFilter: '', ChunkSize: 65536, MaxChunkSize: 2097152,
        ChunkMultipart: false, FormName: '', PostFieldsFile: '', PostFieldsFileId: '', PostFieldsFileSize: '',
        CustomPostFields: '', PostFieldsFilesCount: '', PostFieldsFileIndex: '',
        MaxFileSize: 0, MinFilesCount: 0, MaxFilesCount: 0, ConcurrentUploads: 1, ChunkMode: 'Auto',
        HelpUrl: '', Tag: '', ExistenceBehavior: 'Resume', DisplayErrorMessages: true,
        ShowUploadButton: true, ShowCancelButton: true, ShowHelpButton: false,
        UploadButtonVisible: true, PauseButtonVisible: true, CancelButtonVisible: true, HelpButtonVisible: false,
        AddButtonVisible: true, RemoveButtonVisible: true, AllowFileComments: true,
        ClearButtonVisible: true, GridViewButtonVisible: true, ThumbsViewButtonVisible: true,
        SizeColumnVisible: true, ProgressColumnVisible: true,
        AddButtonIcon: '/Images/add.png', RemoveButtonIcon: '/Images/remove.png', CancelButtonIcon: '/Images/cancel.png',
        PauseButtonIcon: '/Images/pause.png', UploadButtonIcon: '/Images/upload.png', HelpButtonIcon: '/Images/help.png',
        ClearButtonIcon: '/Images/clear.png', GridViewButtonIcon: '/Images/gridview.png', ThumbsViewButtonIcon: '/Images/thumbsview.png',
        ResizeImages: false, ImageSize: 0, ImageWidth: 0, ImageHeight: 0, ImageResizeMode: 'Fit',
        ImageResizeFormat: 'jpeg', JpegQuality: 90, ImagePreserveMetadata: true,
        UploadThumbnails: false, ThumbnailSize: 0, ThumbnailWidth: 0, ThumbnailHeight: 0, ThumbnailResizeMode: 'Fit',
        ThumbnailResizeFormat: 'jpeg', ThumbnailPreserveMetadata: true, ThumbNameTemplate: '',
        OnImagesResizeStart: '', OnImagesResizeProgress: '', OnImagesResizeComplete: '', OnPreviewLoaded: '',
        AvailableView: 'Both', LanguageAutoDetect: false, LanguageFile: 'Extra/Languages/Language_{0}.xml',
        BackColor: '', ForeColor: '', ShowBackgroundImage: true, BackgroundImageUrl: '/Images/drop.png', HiddenMode: false
    };

    // The thumbnail's name when ThumbNameTemplate is empty; {0} is the image's name.
    var THUMB_NAME = 'thumb_{0}';

    // The widget's own texts, by name.
    var TEXTS = {
        Add: 'Add', Remove: 'Remove', Cancel: 'Cancel', Pause: 'Pause', Upload: 'Upload', Help: 'Help',
        Clear: 'Clear', GridView: 'Grid', ThumbsView: 'Thumbnails',
        Name: 'Name', Size: 'Size', Progress: 'Progress', Comment: 'Comment',
        Done: 'Done', Paused: 'Paused', Cancelled: 'Cancelled', Failed: 'Failed',
        FileType: 'The file {0} is not of an allowed type.',
        FileSize: 'The file {0} is larger than {1} bytes.',
        MaxFiles: 'No more than {0} files can be added.',
        MinFiles: 'At least {0} files are needed for an upload.',
        NoFolder: 'The server has no folder to save {0} in.',
        AskResume: 'Part of {0} is already on the server. OK goes on from there, Cancel starts it over.'
    };

    // Each toolbar button: the name in its id, and the method a click calls.
    var BUTTONS = {
        Add: 'choose', Remove: 'remove', Cancel: 'cancel', Pause: 'pause', Upload: 'start', Help: 'help',
        Clear: 'clear', GridView: 'showGrid', ThumbsView: 'showThumbs'
    };

    // Chunk sizes in Auto mode: a chunk faster than FAST_MS doubles the next one, a failed one halves it down to
    // MIN_CHUNK, and a chunk that fails at MIN_CHUNK fails its file.
    var FAST_MS = 1000, MIN_CHUNK = 1024;

    var CSS = '.uuList { width:100%; border-collapse:collapse; } .uuList th, .uuList td { text-align:left; padding:1px 4px; }' +
        ' .uuSelected { background:#cce0ff; } .uuButton { cursor:pointer; margin-right:6px; }' +
        ' .uuButton img { vertical-align:middle; margin-right:2px; } .UploaderMainFrame { overflow:auto; border:1px solid #999; }' +
        ' .uuList img { max-width:24px; max-height:24px; vertical-align:middle; margin-right:4px; }' +
        ' .uuTile { float:left; width:100px; margin:4px; text-align:center; overflow:hidden; }' +
        ' .uuTile img { display:block; margin:0 auto; max-width:96px; max-height:72px; } .uuTile input { width:90px; }';

    function format(text) {
        var args = arguments;
        return text.replace(/\{(\d)\}/g, function (m, i) { return args[+i + 1]; });
    }

    function readSettings(id) {
        var s = $.extend({}, DEFAULTS), font = [];
        var text = $('#' + id + '_dropZoneDiv style').first().text();
        $.each(text.split(';s=').slice(1), function (i, entry) {
            var m = /^\.(\w+)\{([\s\S]*)\}\s*$/.exec(entry), d;
            if (!m) {
                font.push($.trim(entry));
                return;
            }
            d = DEFAULTS[m[1]];
            s[m[1]] = typeof d === 'boolean' ? m[2] === 'True' : typeof d === 'number' ? parseFloat(m[2]) : m[2];
        });
        s.font = font.join(';');
        return s;
    }

    // "*.jpg;*.png" gives ['.jpg', '.png']; an empty filter or "*.*" gives [] (every type).
    function filterTypes(filter) {
        var types = [];
        $.each((filter || '').split(/[;,|]/), function (i, f) {
            f = $.trim(f).toLowerCase().replace(/^\*/, '');
            if (f === '.*' || f === '*') {
                types = null;
                return false;
            }
            if (f) {
                types.push(f.charAt(0) === '.' ? f : '.' + f);
            }
        });
        return types || [];
    }

    function extension(name) {
        var dot = name.lastIndexOf('.');
        return dot < 0 ? '' : name.substring(dot).toLowerCase();
    }

    // The same file on the same control gets the same id, so a later try finds its stored part.
    function clientId(id, file) {
        var text = id + '|' + file.name + '|' + file.size + '|' + (file.lastModified || ''), h = 5381, i;
        for (i = 0; i < text.length; i++) {
            h = ((h * 33) ^ text.charCodeAt(i)) >>> 0;
        }
        return 'u' + h.toString(16) + '_';
    }

    function sizeText(bytes) {
        if (bytes < 1024) {
            return bytes + ' B';
        }
        return bytes < 1048576 ? (bytes / 1024).toFixed(1) + ' KB' : (bytes / 1048576).toFixed(1) + ' MB';
    }

    // The size of a w x h image drawn into a bw x bh box (a side of 0 is free), or null when it stays as it is:
    // an image already inside the box is not enlarged.
    function boxSize(w, h, bw, bh, mode) {
        var scale;
        bw = bw || Infinity;
        bh = bh || Infinity;
        if (w <= bw && h <= bh) {
            return null;
        }
        switch (mode) {
            case 'Stretch': return { w: bw === Infinity ? w : bw, h: bh === Infinity ? h : bh };
            case 'FitByWidth': scale = bw / w; break;
            case 'FitByHeight': scale = bh / h; break;
            default: scale = Math.min(bw / w, bh / h);
        }
        scale = Math.min(scale, 1);
        return { w: Math.max(1, Math.round(w * scale)), h: Math.max(1, Math.round(h * scale)) };
    }

    function readBytes(blob, done) {
        var reader = new FileReader();
        reader.onload = function () { done(new Uint8Array(reader.result)); };
        reader.onerror = function () { done(new Uint8Array(0)); };
        reader.readAsArrayBuffer(blob);
    }

    // The EXIF (APP1) segment of a JPEG, or null.
    function exifSegment(bytes) {
        var i = 2, length;
        while (bytes[0] === 0xFF && bytes[1] === 0xD8 && i + 4 < bytes.length && bytes[i] === 0xFF && bytes[i + 1] !== 0xDA) {
            length = bytes[i + 2] * 256 + bytes[i + 3];
            if (bytes[i + 1] === 0xE1 && String.fromCharCode(bytes[i + 4], bytes[i + 5], bytes[i + 6], bytes[i + 7]) === 'Exif') {
                return bytes.subarray(i, i + 2 + length);
            }
            i += 2 + length;
        }
        return null;
    }

    // Draws the image into the box and hands on the new blob, or the file itself when it stays as it is.
    // keepExif puts the original JPEG's EXIF segment right after the new JPEG's start marker.
    function drawImage(img, file, bw, bh, mode, format, quality, keepExif, done) {
        var size = boxSize(img.naturalWidth, img.naturalHeight, bw, bh, mode), canvas, type;
        if (!size) {
            return done(file);
        }
        canvas = $('<canvas></canvas>').attr({ width: size.w, height: size.h })[0];
        canvas.getContext('2d').drawImage(img, 0, 0, size.w, size.h);
        type = format === 'png' ? 'image/png' : 'image/jpeg';
        canvas.toBlob(function (blob) {
            if (!keepExif || type !== 'image/jpeg') {
                return done(blob);
            }
            readBytes(file, function (bytes) {
                var exif = exifSegment(bytes);
                done(exif ? new Blob([blob.slice(0, 2), exif, blob.slice(2)], { type: type }) : blob);
            });
        }, type, quality / 100);
    }

    function Uploader(id, options) {
        var up = this;
        this.id = id;
        this.options = options || {};
        this.settings = readSettings(id);
        this.types = filterTypes(this.settings.FileTypesFilter);
        this.texts = $.extend({}, TEXTS);
        this.items = [];
        this.run = [];
        this.running = 0;
        this.paused = false;
        this.tiles = this.settings.AvailableView === 'Thumbnails';
        this.zone = $('#' + id + '_dropZoneDiv');
        this.frame = $('#' + id + '_frameDiv');
        window[id + '_frameDiv_Down'] = function (e) { up.frameDown(e); };
        window[id + '_frameDiv_Up'] = function (e) { up.frameUp(e); };
        this.build();
        this.translate();
    }

    Uploader.prototype.build = function () {
        var up = this;
        this.input = $('<input type="file" multiple="multiple" style="display:none" />')
            .attr('id', this.id + '_fileInput').attr('accept', this.types.join(','))
            .change(function () {
                up.add(this.files);
                this.value = '';
            })
            .appendTo(this.zone);
        this.zone.bind('dragenter dragover', function (e) {
            e.preventDefault();
        }).bind('drop', function (e) {
            e.preventDefault();
            up.add(e.originalEvent.dataTransfer.files);
        });
        this.frame.width(this.zone.width() - 30).height(Math.max(this.zone.height() - 50, 60));
        this.buildButtons();
        this.look();
        this.render();
    };

    // BackColor, ForeColor and the font entries style the widget; HiddenMode hides its box.
    Uploader.prototype.look = function () {
        var s = this.settings;
        this.zone.css({ backgroundColor: s.BackColor, color: s.ForeColor });
        if (s.font) {
            this.zone.attr('style', this.zone.attr('style') + ';' + s.font);
        }
        if (s.HiddenMode) {
            $('#' + this.id + '_upCont').hide();
        }
    };

    // LanguageAutoDetect: the texts of LanguageFile for the browser's language replace the English ones.
    Uploader.prototype.translate = function () {
        var up = this, s = this.settings, lang = (navigator.language || navigator.userLanguage || 'en').substring(0, 2);
        if (!s.LanguageAutoDetect) {
            return;
        }
        $.ajax({ url: format(s.LanguageFile, lang.toLowerCase()), dataType: 'xml' }).done(function (xml) {
            $(xml).find('text').each(function () {
                up.texts[$(this).attr('name')] = $(this).text();
            });
            up.buildButtons();
            up.render();
        });
    };

    Uploader.prototype.buildButtons = function () {
        var up = this, s = this.settings;
        $.each(BUTTONS, function (name, method) {
            $('#' + up.id + '_btn' + name).empty().addClass('uuButton')
                .append($('<img alt="" />').attr('src', s[name + 'ButtonIcon']), $('<span></span>').text(up.texts[name]))
                .toggle(up.visible(name))
                .unbind('click').click(function () { up[method](); });
        });
    };

    Uploader.prototype.visible = function (name) {
        var s = this.settings;
        switch (name) {
            case 'Upload': return s.UploadButtonVisible && s.ShowUploadButton;
            case 'Cancel': return s.CancelButtonVisible && s.ShowCancelButton;
            case 'Help': return s.HelpButtonVisible || s.ShowHelpButton;
            // Only Both has two subviews to switch between.
            case 'GridView':
            case 'ThumbsView': return s.AvailableView === 'Both' && s[name + 'ButtonVisible'];
            default: return s[name + 'ButtonVisible'];
        }
    };

    // Calls a callback of the start-up options (onStart ...) or the global function named by a setting
    // (OnImagesResizeStart ...), when it exists.
    Uploader.prototype.fire = function (name) {
        var f = this.options[name] || window[this.settings[name]];
        if ($.isFunction(f)) {
            f.apply(this, Array.prototype.slice.call(arguments, 1));
        }
    };

    Uploader.prototype.error = function (message, item) {
        this.fire('onError', message, item);
        if (this.settings.DisplayErrorMessages) {
            alert(message);
        }
    };

    // The list of files in the frame: rows (Grid, Both with a small preview) or tiles (Thumbnails, or Both after
    // ThumbsView).
    Uploader.prototype.render = function () {
        var up = this, s = this.settings, t = this.texts, table = $('<table class="uuList"></table>'), tiles;
        var head = $('<tr></tr>').append($('<th></th>').text(t.Name));
        this.frame.css('background', s.ShowBackgroundImage && !this.items.length ?
            'url("' + s.BackgroundImageUrl + '") no-repeat center' : '');
        if (this.tiles) {
            tiles = $('<div></div>');
            $.each(this.items, function (i, item) {
                tiles.append(up.row(item, true));
            });
            return this.frame.empty().append(tiles);
        }
        if (s.SizeColumnVisible) {
            head.append($('<th></th>').text(t.Size));
        }
        if (s.ProgressColumnVisible) {
            head.append($('<th></th>').text(t.Progress));
        }
        if (s.AllowFileComments) {
            head.append($('<th></th>').text(t.Comment));
        }
        table.append(head);
        $.each(this.items, function (i, item) {
            table.append(up.row(item));
        });
        this.frame.empty().append(this.items.length ? table : null);
    };

    Uploader.prototype.row = function (item, tile) {
        var s = this.settings, cell = tile ? '<div></div>' : '<td></td>';
        var row = item.row = $(tile ? '<div class="uuRow uuTile"></div>' : '<tr class="uuRow"></tr>')
            .data('item', item).toggleClass('uuSelected', !!item.selected);
        row.append($(cell).text(item.name).prepend(tile || s.AvailableView === 'Both' ? this.preview(item) : null));
        if (s.SizeColumnVisible) {
            row.append($(cell).text(sizeText(item.file.size)));
        }
        if (s.ProgressColumnVisible) {
            row.append($(cell).addClass('uuProgress'));
        }
        if (s.AllowFileComments) {
            row.append($(cell).append($('<input type="text" class="uuComment" />').val(item.comment)
                .bind('change keyup', function () { item.comment = this.value; })));
        }
        this.progress(item);
        return row;
    };

    // An image file's preview; OnPreviewLoaded is called the first time it has loaded.
    Uploader.prototype.preview = function (item) {
        var up = this;
        if (!/^image\//.test(item.file.type)) {
            return null;
        }
        item.url = item.url || URL.createObjectURL(item.file);
        return $('<img alt="" />').load(function () {
            if (!item.previewed) {
                item.previewed = true;
                up.fire('OnPreviewLoaded', item, this);
            }
        }).attr('src', item.url);
    };

    Uploader.prototype.progress = function (item) {
        var t = this.texts, total = item.blob.size;
        var text = { done: t.Done, failed: t.Failed, cancelled: t.Cancelled }[item.state];
        if (!text && item.state !== 'queued') {
            text = (total ? Math.floor(item.offset * 100 / total) : 0) + '%' + (item.halted ? ' ' + t.Paused : '');
        }
        $(item.row).find('.uuProgress').text(text || '');
    };

    Uploader.prototype.frameDown = function (e) {
        this.downOn = e.target;
    };

    // A click on a file's row selects it (Ctrl toggles), a click on the frame's empty part opens the chooser.
    Uploader.prototype.frameUp = function (e) {
        var target = $(e.target), row = target.closest('.uuRow'), item;
        if (target.is('input') || e.target !== this.downOn) {
            return;
        }
        if (row.length) {
            item = row.data('item');
            if (!(e.ctrlKey || e.metaKey)) {
                $.each(this.items, function (i, it) { it.selected = false; });
                this.frame.find('.uuRow').removeClass('uuSelected');
            }
            item.selected = !item.selected;
            row.toggleClass('uuSelected', item.selected);
        } else if (!target.closest('tr', this.frame[0]).length) {
            this.choose();
        }
    };

    Uploader.prototype.choose = function () {
        this.input[0].click();
    };

    Uploader.prototype.help = function () {
        if (this.settings.HelpUrl) {
            window.open(this.settings.HelpUrl, '_blank');
        }
    };

    Uploader.prototype.refusal = function (file) {
        var s = this.settings, t = this.texts;
        if (this.types.length && $.inArray(extension(file.name), this.types) < 0) {
            return format(t.FileType, file.name);
        }
        if (s.MaxFileSize > 0 && file.size > s.MaxFileSize) {
            return format(t.FileSize, file.name, s.MaxFileSize);
        }
        if (s.MaxFilesCount > 0 && this.items.length >= s.MaxFilesCount) {
            return format(t.MaxFiles, s.MaxFilesCount);
        }
    };

    Uploader.prototype.add = function (files) {
        var up = this, added = [];
        $.each(files || [], function (i, file) {
            var refusal = up.refusal(file);
            if (refusal) {
                up.error(refusal);
                return;
            }
            var item = { file: file, blob: file, name: file.name, comment: '', id: clientId(up.id, file), state: 'queued', offset: 0 };
            up.items.push(item);
            added.push(item);
        });
        if (added.length) {
            this.render();
            this.fire('onFilesAdd', added);
        }
    };

    // Remove drops the selected files, Clear (all) every file.
    Uploader.prototype.remove = function (all) {
        var up = this, removed = $.grep(this.items, function (item) { return all || item.selected; });
        if (!removed.length) {
            return;
        }
        $.each(removed, function (i, item) {
            if (item.state === 'uploading' || item.state === 'waiting') {
                up.stop(item, 'cancelled');
            }
        });
        this.items = all ? [] : $.grep(this.items, function (item) { return !item.selected; });
        this.render();
        this.fire('onFilesRemove', removed);
        this.next();
    };

    Uploader.prototype.clear = function () {
        this.remove(true);
    };

    Uploader.prototype.showGrid = function () {
        this.tiles = false;
        this.render();
    };

    Uploader.prototype.showThumbs = function () {
        this.tiles = true;
        this.render();
    };

    // Upload: resumes a paused upload, else sends every file not yet sent.
    Uploader.prototype.start = function () {
        var s = this.settings, waiting;
        if (this.paused) {
            return this.resume();
        }
        if (this.running) {
            return;
        }
        waiting = $.grep(this.items, function (item) { return item.state !== 'done'; });
        if (!waiting.length) {
            return;
        }
        if (waiting.length < s.MinFilesCount) {
            return this.error(format(this.texts.MinFiles, s.MinFilesCount));
        }
        $.each(waiting, function (i, item) { item.state = 'waiting'; });
        this.run = waiting;
        this.fire('onStart', waiting);
        this.prepare(waiting, $.proxy(this.next, this));
    };

    // ResizeImages and UploadThumbnails: each image of the run is drawn smaller before it is sent, and its
    // thumbnail joins the run right after it.
    Uploader.prototype.prepare = function (run, done) {
        var up = this, s = this.settings, i = 0, images = $.grep(run, function (item) {
            return /^image\//.test(item.file.type);
        });
        if (!images.length || !s.ResizeImages && !s.UploadThumbnails) {
            return done();
        }
        this.fire('OnImagesResizeStart', images);
        (function step() {
            var item = images[i++];
            if (!item) {
                up.fire('OnImagesResizeComplete', images);
                return done();
            }
            up.shrink(item, run, function () {
                up.fire('OnImagesResizeProgress', item, i, images.length);
                step();
            });
        })();
    };

    Uploader.prototype.shrink = function (item, run, done) {
        var s = this.settings, img = new Image();
        function thumbnail() {
            if (!s.UploadThumbnails) {
                return done();
            }
            drawImage(img, item.file, s.ThumbnailWidth || s.ThumbnailSize, s.ThumbnailHeight || s.ThumbnailSize,
                s.ThumbnailResizeMode, s.ThumbnailResizeFormat, s.JpegQuality, s.ThumbnailPreserveMetadata, function (blob) {
                    run.splice($.inArray(item, run) + 1, 0, {
                        file: item.file, blob: blob, name: format(s.ThumbNameTemplate || THUMB_NAME, item.name),
                        comment: item.comment, id: item.id + 't', state: 'waiting', offset: 0
                    });
                    done();
                });
        }
        img.onerror = done;
        img.onload = function () {
            if (!s.ResizeImages) {
                return thumbnail();
            }
            drawImage(img, item.file, s.ImageWidth || s.ImageSize, s.ImageHeight || s.ImageSize, s.ImageResizeMode,
                s.ImageResizeFormat, s.JpegQuality, s.ImagePreserveMetadata, function (blob) {
                    item.blob = blob;
                    thumbnail();
                });
        };
        img.src = item.url || (item.url = URL.createObjectURL(item.file));
    };

    Uploader.prototype.pause = function () {
        if (this.paused) {
            return this.resume();
        }
        if (this.running) {
            this.paused = true;
            this.fire('onPause');
        }
    };

    Uploader.prototype.resume = function () {
        var up = this;
        this.paused = false;
        $.each(this.items, function (i, item) {
            if (item.halted) {
                item.halted = false;
                up.send(item);
            }
        });
    };

    Uploader.prototype.cancel = function () {
        var up = this, stopped = $.grep(this.run, function (item) {
            return item.state === 'uploading' || item.state === 'waiting';
        });
        if (!stopped.length) {
            return;
        }
        this.paused = false;
        $.each(stopped, function (i, item) {
            up.stop(item, 'cancelled');
            up.fire('onFileCancelled', item);
        });
        this.run = [];
        this.fire('onCancel');
    };

    // Ends one file's upload: state 'done', 'failed' or 'cancelled'.
    Uploader.prototype.stop = function (item, state) {
        var xhr = item.xhr;
        if (item.state === 'uploading') {
            this.running--;
        }
        item.state = state;
        item.halted = false;
        item.xhr = null;
        if (xhr && state !== 'done') {
            xhr.abort();
        }
        this.progress(item);
    };

    // Starts files until ConcurrentUploads run, and calls onComplete once the run has none left.
    Uploader.prototype.next = function () {
        var waiting;
        while (this.running < this.settings.ConcurrentUploads) {
            waiting = $.grep(this.run, function (item) { return item.state === 'waiting'; });
            if (!waiting.length) {
                break;
            }
            this.running++;
            waiting[0].state = 'uploading';
            this.fire('onFileStart', waiting[0]);
            this.locate(waiting[0], true);
        }
        if (!this.running && this.run.length) {
            waiting = this.run;
            this.run = [];
            this.fire('onComplete', waiting);
        }
    };

    // Asks the handler for the length already stored and goes on from there; on a file's first try the
    // ExistenceBehavior decides whether a stored part is kept.
    Uploader.prototype.locate = function (item, first) {
        var up = this, s = this.settings;
        item.chunkSize = item.chunkSize || s.ChunkSize;
        this.ask(item, { getUploadedFileLength: true }, null, function (reply) {
            var stored = parseInt(reply, 10);
            if (stored === -1 || isNaN(stored)) {
                return up.fail(item, stored === -1 ? format(up.texts.NoFolder, item.name) : reply);
            }
            if (stored > item.blob.size || first && s.ExistenceBehavior === 'Overwrite' ||
                    first && stored > 0 && s.ExistenceBehavior === 'AskUser' && !confirm(format(up.texts.AskResume, item.name))) {
                stored = 0;
            }
            item.offset = stored;
            item.chunk = stored > 0 ? 1 : 0;
            if (first && stored > 0) {
                up.fire('onFileResumed', item, stored);
            }
            up.send(item);
        });
    };

    // Sends the chunk at item.offset; the reply to the last one ends the file.
    Uploader.prototype.send = function (item) {
        var up = this, s = this.settings, end, last, began = new Date().getTime();
        if (this.paused) {
            item.halted = true;
            this.progress(item);
            return;
        }
        end = Math.min(item.offset + (s.ChunkMode === 'Manual' ? s.ChunkSize : item.chunkSize), item.blob.size);
        last = end >= item.blob.size;
        this.ask(item, { chunkId: item.chunk, isCompleted: last }, item.blob.slice(item.offset, end), function (reply) {
            if (last && /^UPLOAD:COMPLETED:/.test(reply)) {
                item.offset = end;
                up.stop(item, 'done');
                up.fire('onFileProgress', item, end, item.blob.size);
                up.fire('onFileComplete', item, reply);
                return up.next();
            }
            if (last || !/^UPLOAD:(STARTED|CHUNK):/.test(reply)) {
                return up.fail(item, reply || up.texts.Failed);
            }
            item.offset = end;
            item.chunk++;
            if (new Date().getTime() - began < FAST_MS) {
                item.chunkSize = Math.min(item.chunkSize * 2, s.MaxChunkSize);
            }
            up.progress(item);
            up.fire('onFileProgress', item, end, item.blob.size);
            up.send(item);
        }, function (message) {
            if (s.ChunkMode === 'Manual' || item.chunkSize <= MIN_CHUNK) {
                return up.fail(item, message);
            }
            item.chunkSize = Math.max(Math.floor(item.chunkSize / 2), MIN_CHUNK);
            up.locate(item, false);
        });
    };

    Uploader.prototype.fail = function (item, message) {
        this.stop(item, 'failed');
        this.error(message, item);
        this.next();
    };

    // One request to the handler. The handler URL-decodes fileName, clientId, componentId and customData once
    // more after the query string is read, so those go encoded twice.
    Uploader.prototype.ask = function (item, query, chunk, done, failed) {
        var up = this, s = this.settings, data = chunk, type = 'application/octet-stream', xhr;
        var q = $.extend({
            fileName: encodeURIComponent(item.name), clientId: encodeURIComponent(item.id),
            componentId: encodeURIComponent(item.comment), customData: encodeURIComponent(s.Tag)
        }, query);
        if (chunk && s.ChunkMultipart) {
            q.hasFile = true;
            data = this.form(item, chunk);
            type = false;
        }
        xhr = item.xhr = $.ajax({
            url: s.UploadHandler + (s.UploadHandler.indexOf('?') < 0 ? '?' : '&') + $.param(q),
            type: 'POST', data: data, processData: false, contentType: type, dataType: 'text'
        }).done(function (reply) {
            if (item.xhr === xhr) {
                done($.trim(reply));
            }
        }).fail(function (x, status, error) {
            if (item.xhr === xhr) {
                (failed || $.proxy(up.fail, up, item))(error || status);
            }
        });
    };

    // The multipart body of a chunk: the fields of FormName's form, CustomPostFields, the named file fields
    // and the chunk itself.
    Uploader.prototype.form = function (item, chunk) {
        var s = this.settings, data = new FormData();
        if (s.FormName) {
            $.each($('#' + s.FormName).serializeArray(), function (i, field) { data.append(field.name, field.value); });
        }
        $.each(s.CustomPostFields.split('&'), function (i, pair) {
            var at = pair.indexOf('=');
            if (pair) {
                data.append(decodeURIComponent(at < 0 ? pair : pair.substring(0, at)), at < 0 ? '' : decodeURIComponent(pair.substring(at + 1)));
            }
        });
        if (s.PostFieldsFileId) {
            data.append(s.PostFieldsFileId, item.id);
        }
        if (s.PostFieldsFileSize) {
            data.append(s.PostFieldsFileSize, item.blob.size);
        }
        if (s.PostFieldsFilesCount) {
            data.append(s.PostFieldsFilesCount, this.run.length);
        }
        if (s.PostFieldsFileIndex) {
            data.append(s.PostFieldsFileIndex, $.inArray(item, this.run));
        }
        data.append(s.PostFieldsFile || 'file', chunk, item.name);
        return data;
    };

    $(function () {
        $('<style type="text/css"></style>').text(CSS).appendTo('head');
    });

    // $('#<ID>').uploader(options): no element carries the bare id, so the control's id is taken from the selector.
    $.fn.uploader = function (options) {
        new Uploader(this.selector.replace(/^#/, ''), options);
        return this;
    };
})(jQuery);
