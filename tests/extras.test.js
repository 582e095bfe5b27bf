// The client script's image resizing, thumbnails, views and language file, on tests/fixtures/extras.aspx.
const test = require('node:test');
const assert = require('node:assert');
const { SITE_URL, uploads, page, waitFor, fs } = require('./helpers');

async function fixture(options) {
    const p = await page(options);
    await p.goto(SITE_URL + '/fixtures/extras.aspx');
    return p;
}

// A 400 x 200 image drawn by the browser, as png or jpeg bytes.
async function image(p, type) {
    const url = await p.evaluate(t => {
        const c = document.createElement('canvas');
        c.width = 400;
        c.height = 200;
        c.getContext('2d').fillStyle = '#c33';
        c.getContext('2d').fillRect(0, 0, 300, 150);
        return c.toDataURL(t);
    }, type);
    return Buffer.from(url.split(',')[1], 'base64');
}

function pngSize(b) {
    return [b.readUInt32BE(16), b.readUInt32BE(20)];
}

async function upload(p, id, name, buffer, mimeType, arrived) {
    await p.setInputFiles('#' + id + '_fileInput', { name, mimeType, buffer });
    await p.click('#' + id + '_btnUpload');
    await waitFor(() => fs.existsSync(arrived));
}

test('ResizeImages with Fit keeps the proportions inside the box, with the resize callbacks', async () => {
    const p = await fixture();
    await upload(p, 'Fit', 'wide.png', await image(p, 'image/png'), 'image/png', uploads('fit', 'wide.png'));
    const events = await p.evaluate(() => events);
    await p.close();
    assert.deepStrictEqual(pngSize(fs.readFileSync(uploads('fit', 'wide.png'))), [100, 50]);
    assert.deepStrictEqual(events, ['resizeStart:1', 'resizeProgress:1/1', 'resizeComplete']);
});

test('Stretch fills the box, and the thumbnail arrives under the template name', async () => {
    const p = await fixture();
    await upload(p, 'Stretch', 'pic.png', await image(p, 'image/png'), 'image/png', uploads('stretch', 'small_pic.png'));
    await waitFor(() => fs.existsSync(uploads('stretch', 'pic.png')));
    await p.close();
    assert.deepStrictEqual(pngSize(fs.readFileSync(uploads('stretch', 'pic.png'))), [100, 100]);
    assert.deepStrictEqual(pngSize(fs.readFileSync(uploads('stretch', 'small_pic.png'))), [20, 10]);
});

test('a resized JPEG keeps the EXIF segment of the original with ImagePreserveMetadata', async () => {
    const p = await fixture();
    const jpeg = await image(p, 'image/jpeg');
    const exif = Buffer.from('ffe10016457869660000' + '4d4d002a00000008' + '0000' + '00000000', 'hex');
    const original = Buffer.concat([jpeg.subarray(0, 2), exif, jpeg.subarray(2)]);
    await upload(p, 'Exif', 'photo.jpg', original, 'image/jpeg', uploads('exif', 'photo.jpg'));
    await p.close();
    const arrived = fs.readFileSync(uploads('exif', 'photo.jpg'));
    assert.ok(arrived.length < original.length);
    assert.deepStrictEqual(arrived.subarray(0, 2 + exif.length), Buffer.concat([jpeg.subarray(0, 2), exif]));
});

test('the Thumbnails view shows a tile with a preview for an image file', async () => {
    const p = await fixture();
    await p.setInputFiles('#Tiles_fileInput', [{ name: 'tile.png', mimeType: 'image/png', buffer: await image(p, 'image/png') },
        { name: 'notes.txt', mimeType: 'text/plain', buffer: Buffer.from('text') }]);
    await waitFor(() => p.evaluate(() => events.includes('preview:tile.png')));
    const previews = await p.locator('#Tiles_frameDiv .uuTile img').count();
    const rows = await p.locator('#Tiles_frameDiv tr').count();
    await p.close();
    assert.strictEqual(previews, 1);
    assert.strictEqual(rows, 0);
});

test("the language file's texts replace the English ones, and a missing file leaves English", async () => {
    const p = await fixture({ locale: 'fr-FR' });
    await waitFor(async () => (await p.textContent('#French_btnAdd')) === 'Ajouter');
    await p.setInputFiles('#French_fileInput', { name: 'a.txt', mimeType: 'text/plain', buffer: Buffer.from('a') });
    const texts = [await p.textContent('#French_btnUpload'), await p.textContent('#French_frameDiv th'),
        await p.textContent('#French_btnPause'), await p.textContent('#Missing_btnAdd')];
    await p.close();
    assert.deepStrictEqual(texts, ['Envoyer', 'Nom', 'Pause', 'Add']);
});
