// UltimateUploader.Render as served: the settings entries of the style block, the size and the start-up script.
const test = require('node:test');
const assert = require('node:assert');
const { SITE_URL } = require('./helpers');

async function html(page) {
    const res = await fetch(SITE_URL + page);
    assert.strictEqual(res.status, 200);
    return res.text();
}

function styleOf(text, id) {
    const start = text.indexOf("id='" + id + "_dropZoneDiv'");
    return text.slice(text.indexOf('<style>', start), text.indexOf('</style>', start));
}

test('the app page carries the tag of UltimateUploader1 only, and the zone size on the table', async () => {
    const text = await html('/Default.aspx');
    assert.ok(styleOf(text, 'UltimateUploader1').includes(';s=.Tag{543}'));
    assert.ok(!styleOf(text, 'UltimateUploader2').includes('.Tag{'));
    assert.match(styleOf(text, 'UltimateUploader1'), /\.MainTable\s*\{ background:transparent; width:400px; height:200px; \}/);
});

test('a setting is written only when it differs from its default, the handler as an absolute URL', async () => {
    const text = await html('/fixtures/render.aspx');
    const plain = styleOf(text, 'Plain'), set = styleOf(text, 'Set');
    assert.ok(!/ChunkSize|ChunkMode|UploadHandler|DisplayErrorMessages|PreserveMetadata/.test(plain));
    assert.ok(set.includes(';s=.ChunkSize{1024}'));
    assert.ok(set.includes(';s=.ChunkMode{Manual}'));
    assert.ok(set.includes(';s=.UploadHandler{' + SITE_URL + '/fixtures/Other.ashx}'));
    const secure = styleOf(text, 'Secure');
    assert.ok(secure.includes(';s=.UploadHandler{https://files.example.org/Upload.ashx}'));
    assert.ok(secure.includes(';s=.HelpUrl{https://help.example.org/}'));
    assert.ok(secure.includes(';s=font-size:13.3333'), 'points in pixels with a dot under a de-DE page');
});

test('the zone is clamped to at least 400 by 200', async () => {
    const text = await html('/fixtures/render.aspx');
    assert.ok(text.includes("width:600px; height:200px;' id='Set_dropZoneDiv'"));
    assert.match(styleOf(text, 'Set'), /width:600px; height:200px;/);
});

test('FreeMode writes the markup and styles but no start-up call', async () => {
    const text = await html('/fixtures/render.aspx');
    assert.ok(text.includes("id='Free_frameDiv'"));
    assert.ok(styleOf(text, 'Free').includes('.MainTable'));
    assert.ok(!text.includes("$('#Free').uploader("));
    assert.ok(text.includes("$('#Plain').uploader("));
});

test('the generated methods click their buttons and a set callback reaches the options', async () => {
    const text = await html('/fixtures/render.aspx');
    assert.ok(text.includes("function goUp()\n{ $('#Set_btnUpload').click(); }"));
    assert.ok(text.includes("function goPause()\n{ $('#Set_btnPause').click(); }"));
    assert.ok(text.includes("function goCancel()\n{ $('#Set_btnCancel').click(); }"));
    assert.match(text, /\$\('#Set'\)\.uploader\(\s*\{\s*onFileComplete : fileDone,/);
});
