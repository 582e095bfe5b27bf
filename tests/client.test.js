// The client script in headless Chromium: the test app's page and tests/fixtures/client.aspx.
const test = require('node:test');
const assert = require('node:assert');
const { SITE_URL, uploads, page, waitFor, fs } = require('./helpers');

function bytes(n, seed) {
    const b = Buffer.alloc(n);
    for (let i = 0; i < n; i++) b[i] = (i * 7 + seed) & 255;
    return b;
}

const file = name => ({ name, mimeType: 'text/plain', buffer: Buffer.from(name) });

async function fixture(route) {
    const p = await page();
    if (route) await p.route('**/Upload.ashx*', route);
    await p.goto(SITE_URL + '/fixtures/client.aspx');
    return p;
}

const slow = async route => { await new Promise(r => setTimeout(r, 40)); await route.continue(); };
const chunkIds = p => p.requests.filter(u => u.includes('chunkId=')).map(u => +/chunkId=(\d+)/.exec(u)[1]);

test('two files, one with a comment, are uploaded from the app page into Uploads/543', async () => {
    const p = await page();
    const replies = [];
    p.on('response', async r => { if (r.url().includes('Upload.ashx')) replies.push(await r.text()); });
    await p.goto(SITE_URL + '/Default.aspx');
    const one = bytes(150000, 1), two = bytes(300, 2);
    await p.setInputFiles('#UltimateUploader1_fileInput', [
        { name: 'page one.bin', mimeType: 'application/octet-stream', buffer: one },
        { name: 'page-two.bin', mimeType: 'application/octet-stream', buffer: two }]);
    await p.fill('#UltimateUploader1_frameDiv tr.uuRow >> nth=1 >> .uuComment', 'my note');
    await p.click('#UltimateUploader1_btnUpload');
    await waitFor(() => replies.filter(r => r.startsWith('UPLOAD:COMPLETED:')).length === 2);
    await p.close();
    assert.deepStrictEqual(fs.readFileSync(uploads('543', 'page one.bin')), one);
    assert.deepStrictEqual(fs.readFileSync(uploads('543', 'page-two.bin')), two);
    assert.ok(replies.includes('UPLOAD:COMPLETED:FileName=page-two.bin;testvalue'));
    assert.ok(p.requests.some(u => u.includes('fileName=page-two.bin') && u.includes('componentId=my%2520note')));
});

test('a paused upload resumes where it stopped and arrives whole', async () => {
    const p = await fixture(slow);
    const data = bytes(40 * 1024, 3);
    await p.setInputFiles('#Chunks_fileInput', { name: 'paused.bin', mimeType: 'application/octet-stream', buffer: data });
    await p.evaluate(() => startChunks());
    await waitFor(() => chunkIds(p).length >= 5);
    await p.evaluate(() => pauseChunks());
    await new Promise(r => setTimeout(r, 300));
    const sent = p.requests.length;
    await new Promise(r => setTimeout(r, 300));
    assert.strictEqual(p.requests.length, sent);
    await p.click('#Chunks_btnPause');
    await waitFor(() => fs.existsSync(uploads('chunks', 'paused.bin')));
    const ids = chunkIds(p);
    await p.close();
    assert.deepStrictEqual(ids, [...Array(40).keys()]);
    assert.deepStrictEqual(fs.readFileSync(uploads('chunks', 'paused.bin')), data);
});

test('a cancelled upload goes on from the stored length when uploaded again', async () => {
    const p = await fixture(slow);
    const data = bytes(30 * 1024, 4);
    await p.setInputFiles('#Chunks_fileInput', { name: 'cancelled.bin', mimeType: 'application/octet-stream', buffer: data });
    await p.click('#Chunks_btnUpload');
    await waitFor(() => chunkIds(p).length >= 5);
    await p.evaluate(() => cancelChunks());
    await new Promise(r => setTimeout(r, 300));
    const stored = fs.statSync(uploads(/clientId=(\w+)/.exec(p.requests[0])[1] + 'cancelled.bin')).size;
    const before = chunkIds(p).length;
    await p.click('#Chunks_btnUpload');
    await waitFor(() => fs.existsSync(uploads('chunks', 'cancelled.bin')));
    const events = await p.evaluate(() => events);
    const after = chunkIds(p).slice(before);
    await p.close();
    assert.ok(stored > 0 && stored < data.length);
    assert.ok(!after.includes(0));
    assert.strictEqual(after.length, 30 - stored / 1024);
    assert.ok(events.includes('cancel') && events.includes('fileCancelled:cancelled.bin'));
    assert.ok(events.includes('fileResumed:cancelled.bin:' + stored));
    assert.deepStrictEqual(fs.readFileSync(uploads('chunks', 'cancelled.bin')), data);
});

test('Overwrite starts a stored file over, AskUser asks and goes on when told to', async () => {
    const p = await fixture(slow);
    const questions = [];
    p.on('dialog', d => { questions.push(d.message()); d.accept(); });
    const data = bytes(12 * 1024, 7), sent = {};
    for (const id of ['Over', 'Ask']) {
        const name = id + '.bin';
        const mine = () => chunkIds({ requests: p.requests.filter(u => u.includes('fileName=' + name)) });
        await p.setInputFiles('#' + id + '_fileInput', { name, mimeType: 'application/octet-stream', buffer: data });
        await p.click('#' + id + '_btnUpload');
        await waitFor(() => mine().length >= 4);
        await p.click('#' + id + '_btnCancel');
        await new Promise(r => setTimeout(r, 200));
        const before = mine().length;
        await p.click('#' + id + '_btnUpload');
        await waitFor(() => fs.existsSync(uploads(id.toLowerCase(), name)));
        sent[id] = mine().slice(before);
        assert.deepStrictEqual(fs.readFileSync(uploads(id.toLowerCase(), name)), data);
    }
    await p.close();
    assert.deepStrictEqual(sent.Over, [...Array(12).keys()]);
    assert.ok(!sent.Ask.includes(0) && sent.Ask.length < 12);
    assert.deepStrictEqual(questions, ['Part of Ask.bin is already on the server. OK goes on from there, Cancel starts it over.']);
});

test('Auto chunks grow while fast, and a failed chunk is tried again smaller from the stored length', async () => {
    const p = await page();
    const sizes = [];
    let failed = false;
    await p.route('**/Upload.ashx*', route => {
        const body = route.request().postDataBuffer();
        if (body) sizes.push(body.length);
        if (!failed && route.request().url().includes('chunkId=2')) {
            failed = true;
            return route.abort();
        }
        return route.continue();
    });
    await p.goto(SITE_URL + '/Default.aspx');
    const data = bytes(700000, 8);
    await p.setInputFiles('#UltimateUploader2_fileInput', { name: 'auto.bin', mimeType: 'application/octet-stream', buffer: data });
    await p.click('#UltimateUploader2_btnUpload');
    await waitFor(() => fs.existsSync(uploads('auto.bin')));
    await p.close();
    assert.deepStrictEqual(sizes.slice(0, 4), [65536, 131072, 262144, 131072]);
    assert.ok(p.requests[4].includes('getUploadedFileLength=true'));
    assert.deepStrictEqual(fs.readFileSync(uploads('auto.bin')), data);
});

test('files outside the filter, too large or too many are refused, and too few are not sent', async () => {
    const p = await fixture();
    await p.setInputFiles('#Rules_fileInput', [
        { name: 'a.exe', mimeType: 'application/octet-stream', buffer: bytes(10, 0) },
        { name: 'big.txt', mimeType: 'text/plain', buffer: bytes(101, 0) },
        { name: 'ok.txt', mimeType: 'text/plain', buffer: bytes(100, 0) }]);
    await p.click('#Rules_btnUpload');
    await p.setInputFiles('#Rules_fileInput', [
        { name: 'ok.csv', mimeType: 'text/csv', buffer: bytes(5, 0) },
        { name: 'third.txt', mimeType: 'text/plain', buffer: bytes(5, 0) }]);
    const events = await p.evaluate(() => events);
    const rows = await p.locator('#Rules_frameDiv tr.uuRow').count();
    assert.strictEqual(await p.getAttribute('#Rules_fileInput', 'accept'), '.txt,.csv');
    await p.close();
    assert.deepStrictEqual(events, ['error:The file a.exe is not of an allowed type.',
        'error:The file big.txt is larger than 100 bytes.', 'error:At least 2 files are needed for an upload.',
        'error:No more than 2 files can be added.']);
    assert.strictEqual(rows, 2);
    assert.strictEqual(p.requests.length, 0);
});

test('StartMethod uploads in Manual chunks with the callbacks in order', async () => {
    const p = await fixture();
    const data = bytes(2500, 5);
    await p.setInputFiles('#Chunks_fileInput', { name: 'manual.bin', mimeType: 'application/octet-stream', buffer: data });
    await p.evaluate(() => startChunks());
    await waitFor(() => p.evaluate(() => events.includes('complete')));
    const events = await p.evaluate(() => events);
    await p.close();
    assert.deepStrictEqual(chunkIds(p), [0, 1, 2]);
    assert.deepStrictEqual(events, ['filesAdd', 'start', 'fileStart:manual.bin', 'fileComplete:manual.bin', 'complete']);
    assert.deepStrictEqual(fs.readFileSync(uploads('chunks', 'manual.bin')), data);
});

test('multipart chunks carry the file field, the named fields, the custom pairs and the form', async () => {
    const p = await page();
    await p.addInitScript(() => {
        const append = FormData.prototype.append;
        window.fields = [];
        FormData.prototype.append = function (name, value, file) {
            fields.push(name + '=' + (file || value));
            return append.apply(this, arguments);
        };
    });
    await p.goto(SITE_URL + '/fixtures/client.aspx');
    const data = bytes(1500, 6);
    await p.setInputFiles('#Multi_fileInput', { name: 'multi.bin', mimeType: 'application/octet-stream', buffer: data });
    await p.click('#Multi_btnUpload');
    await waitFor(() => fs.existsSync(uploads('multi', 'multi.bin')));
    const fields = await p.evaluate(() => fields);
    await p.close();
    assert.ok(p.requests.filter(u => u.includes('chunkId=')).every(u => u.includes('hasFile=true')));
    for (const field of ['upfile=multi.bin', 'fsize=1500', 'a=1', 'b=two', 'extra=fromForm']) {
        assert.strictEqual(fields.filter(f => f === field).length, 2, field);
    }
    assert.ok(fields.some(f => /^fid=u\w+_$/.test(f)));
    assert.deepStrictEqual(fs.readFileSync(uploads('multi', 'multi.bin')), data);
});

test("Add, the frame's empty part and a drop add files, and Remove drops the clicked row", async () => {
    const p = await fixture();
    let [chooser] = await Promise.all([p.waitForEvent('filechooser'), p.click('#Chunks_btnAdd')]);
    await chooser.setFiles([file('r1.txt'), file('r2.txt')]);
    [chooser] = await Promise.all([p.waitForEvent('filechooser'), p.click('#Chunks_frameDiv', { position: { x: 50, y: 120 } })]);
    await chooser.setFiles([file('r3.txt')]);
    await p.dispatchEvent('#Chunks_dropZoneDiv', 'drop', {
        dataTransfer: await p.evaluateHandle(() => {
            const transfer = new DataTransfer();
            transfer.items.add(new File(['dropped'], 'r4.txt', { type: 'text/plain' }));
            return transfer;
        })
    });
    await p.click('#Chunks_frameDiv tr.uuRow >> nth=1 >> td >> nth=0');
    await p.click('#Chunks_btnRemove');
    const names = await p.locator('#Chunks_frameDiv tr.uuRow td:first-child').allInnerTexts();
    const events = await p.evaluate(() => events);
    await p.close();
    assert.deepStrictEqual(names, ['r1.txt', 'r3.txt', 'r4.txt']);
    assert.deepStrictEqual(events, ['filesAdd', 'filesAdd', 'filesAdd', 'filesRemove']);
});

test('ThumbsView and GridView switch the views of Both, Clear empties the list; Grid hides all three', async () => {
    const p = await fixture();
    await p.setInputFiles('#Views_fileInput', [file('v1.txt'), file('v2.txt')]);
    await p.click('#Views_btnThumbsView');
    const tiles = [await p.locator('#Views_frameDiv .uuTile').count(), await p.locator('#Views_frameDiv tr').count()];
    await p.click('#Views_btnGridView');
    const rows = await p.locator('#Views_frameDiv tr.uuRow').count();
    await p.click('#Views_btnClear');
    const left = await p.locator('#Views_frameDiv .uuRow').count();
    const events = await p.evaluate(() => events);
    const hidden = [];
    for (const name of ['Clear', 'GridView', 'ThumbsView']) hidden.push(await p.isHidden('#Grid_btn' + name));
    await p.close();
    assert.deepStrictEqual(tiles, [2, 0]);
    assert.strictEqual(rows, 2);
    assert.strictEqual(left, 0);
    assert.deepStrictEqual(events, ['removed:v1.txt,v2.txt']);
    assert.deepStrictEqual(hidden, [true, true, true]);
});
