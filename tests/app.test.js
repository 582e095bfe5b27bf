// The test app as the host serves it: the page and the upload handler routed to MyHandler.
const test = require('node:test');
const assert = require('node:assert');
const { SITE_URL, uploads, send, fs } = require('./helpers');

test('a file sent in two raw chunks lands as Uploads/543/<name>', async () => {
    const q = 'fileName=two.txt&clientId=app1&customData=543';
    assert.strictEqual(await send(q + '&getUploadedFileLength=true'), '0');
    assert.strictEqual(await send(q + '&chunkId=0&isCompleted=false', 'first,'), 'UPLOAD:STARTED:');
    assert.strictEqual(await send(q + '&getUploadedFileLength=true'), '6');
    const reply = await send(q + '&chunkId=1&isCompleted=true', 'second');
    assert.match(reply, /^UPLOAD:COMPLETED:FileName=two\.txt;/);
    assert.strictEqual(fs.readFileSync(uploads('543', 'two.txt'), 'utf8'), 'first,second');
    assert.match(await send('fileName=one.txt&customData=543', 'whole'), /^UPLOAD:COMPLETED:FileName=one\.txt;/);
    assert.strictEqual(fs.readFileSync(uploads('543', 'one.txt'), 'utf8'), 'whole');
});

test('a multipart chunk is stored like a raw one', async () => {
    const form = new FormData();
    form.append('file', new Blob(['multi']), 'part.txt');
    const reply = await send('fileName=part.txt&clientId=app2&customData=543&hasFile=true', form);
    assert.match(reply, /^UPLOAD:COMPLETED:FileName=part\.txt;/);
    assert.strictEqual(fs.readFileSync(uploads('543', 'part.txt'), 'utf8'), 'multi');
});

test('the handler refuses a missing file, a tag outside Uploads and a name outside the folder', async () => {
    assert.strictEqual(await send('fileName=none.txt&clientId=app3&hasFile=true', 'raw'), '-3');
    assert.strictEqual(await send('fileName=esc.txt&clientId=app3&customData=../x', 'x'),
        'ERR_OCCURED:CUSTOM_EVT:Invalid upload tag.');
    const outside = '/tmp/uploader-outside-' + process.pid + '.txt';
    assert.strictEqual(await send('fileName=' + encodeURIComponent(outside) + '&clientId=app3', 'x'), '');
    assert.ok(!fs.existsSync(outside));
    assert.strictEqual(await send('fileName=page.aspx&clientId=app3&customData=543', 'x'), 'ERR_OCCURED');
    assert.ok(!fs.existsSync(uploads('543', 'page.aspx')) && !fs.existsSync(uploads('app3page.aspx')));
});

test('the page renders both uploaders and starts each', async () => {
    const res = await fetch(SITE_URL + '/Default.aspx');
    assert.strictEqual(res.status, 200);
    const html = await res.text();
    for (const id of ['UltimateUploader1', 'UltimateUploader2']) {
        assert.ok(html.includes("id='" + id + "_dropZoneDiv'"));
        assert.ok(html.includes("id='" + id + "_btnUpload'"));
        assert.ok(html.includes("$('#" + id + "').uploader("));
    }
});
