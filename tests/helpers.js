// Shared by the tests: the hosted copy of the test app (test.sh sets SITE_URL and SITE_DIR) and
// headless Chromium through playwright-core.
const fs = require('fs');
const path = require('path');

const SITE_URL = process.env.SITE_URL || 'http://127.0.0.1:8080';
const SITE_DIR = process.env.SITE_DIR || path.join(__dirname, '..', '002_UploadControlForAspNetTestApp', 'src');

function uploads(...parts) {
    return path.join(SITE_DIR, 'Uploads', ...parts);
}

async function send(query, body, headers) {
    const res = await fetch(SITE_URL + '/Upload.ashx?' + query, { method: 'POST', body, headers });
    return res.text();
}

async function page(options) {
    const { chromium } = require('playwright-core');
    const browser = await chromium.launch({
        executablePath: '/usr/bin/chromium',
        args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update',
            '--disable-sync', '--no-first-run']
    });
    const p = await browser.newPage(options);
    p.requests = [];
    p.on('request', r => { if (r.url().includes('Upload.ashx')) p.requests.push(r.url()); });
    p.close = () => browser.close();
    return p;
}

async function waitFor(test, ms = 15000) {
    const end = Date.now() + ms;
    while (!(await test())) {
        if (Date.now() > end) throw new Error('timed out');
        await new Promise(r => setTimeout(r, 100));
    }
}

module.exports = { SITE_URL, SITE_DIR, uploads, send, page, waitFor, fs };
