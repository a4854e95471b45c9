const test = require('node:test');
const assert = require('node:assert');
const { open } = require('./page');

// The Images page (for a user with every right) over api/SharedAssets, answered as the Web API answers it: the items as
// plain JSON, the total in X-Total-Count; what the page sent is kept in calls.
const ASSETS = [{ SharedAssetId: 1, Name: 'order-flow', Title: 'Order flow', FileSize: 2048, ContentType: 'image/png', IsDeleted: false, Tags: [] },
    { SharedAssetId: 2, Name: 'erp-logo', Title: 'ERP logo', FileSize: 512, ContentType: 'image/png', IsDeleted: false, Tags: [] }];
function images(calls) {
    return open('images', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/SharedAssets\?/).respond((method, url) => { calls.push('GET ' + url); return [200, ASSETS, { 'X-Total-Count': '62' }]; });
        $httpBackend.whenGET(/^\/api\/Tags\/Search/).respond({ Collection: { Items: [] } });
        const record = (method, url, data) => { calls.push([method, url, typeof data === 'object' ? Object.fromEntries(data.entries()) : JSON.parse(data || '{}')]); return [200, ASSETS[0]]; };
        for (const method of ['POST', 'PUT', 'DELETE']) $httpBackend.when(method, /^\/api\/SharedAssets/).respond(record);
    });
}
const scope = (page, selector) => page.window.angular.element(page.$(selector)[0]).scope();

test('the Images page lists its images, saves an edit (not with a bad slug), archives one and uploads a new one', () => {
    const calls = [];
    const page = images(calls);
    page.flush();
    assert.match(calls[0], /kind=image.*page=1&pageSize=25/);
    assert.match(page.text('.image-card:first'), /Order flow.*order-flow.*2\.0 KB/);

    page.act(() => page.$('.image-card:first [data-testid="image-card-edit-btn"]').trigger('click'));
    page.act($ => $('#editName').val('Order Flow').trigger('input'));
    page.act($ => $('#editImageModal button:contains(Save)').trigger('click'));
    assert.equal(page.text('#editImageModal .invalid-feedback'), 'Use lowercase letters, numbers and hyphens only.');
    page.act($ => $('#editName').val('order-flow').trigger('input'));
    page.act($ => $('#editTitle').val('Order flow, 2027').trigger('input'));
    page.act($ => $('#editImageModal button:contains(Save)').trigger('click'));

    page.act(() => page.$('.image-card:last a.dropdown-item:contains(Archive)').trigger('click'));
    assert.match(page.text('#ConfirmModalDeleteImage .modal-body'), /Archive Image: erp-logo/);
    page.act($ => $('#ConfirmModalDeleteImage button:contains(Yes)').trigger('click'));

    page.act($ => $('[data-testid="library-upload-new"]').trigger('click'));
    const picker = scope(page, '#UploadAssetModal');
    const file = new page.window.File(['png'], 'new-logo.png', { type: 'image/png' });
    page.act(() => picker.onUploadFileSelected({ files: [file] }));
    page.act($ => $('#UploadAssetModalUploadTitle').val('New logo').trigger('input'));
    page.act($ => $('#UploadAssetModal [data-testid="asset-picker-upload-submit"]').trigger('click'));

    const sent = calls.filter(c => Array.isArray(c));
    assert.deepEqual(sent.map(c => c[0] + ' ' + c[1]), ['PUT /api/SharedAssets/1', 'DELETE /api/SharedAssets/2', 'POST /api/SharedAssets']);
    assert.equal(sent[0][2].Title, 'Order flow, 2027');
    assert.deepEqual([sent[2][2].kind, sent[2][2].title, sent[2][2].file.name], ['image', 'New logo', 'new-logo.png']);
    assert.equal(calls.filter(c => typeof c === 'string').length, 4); // listed again after each
});

test('the image picker pages through the library and hands the chosen image back, refusing an upload without a Title', async () => {
    const calls = [];
    const page = images(calls);
    page.flush();
    // A page's manager (here the Images page's) opens the picker on the library.
    let chosen;
    page.act(() => scope(page, '[ng-controller=imageManagerController]').uploadAssetPickerManager.open({ select: (asset, choice) => { chosen = [asset.SharedAssetId, choice.altText]; } }));
    assert.match(calls[calls.length - 1], /kind=image.*page=1&pageSize=30/);
    page.act($ => $('#UploadAssetModal button:contains(Next)').trigger('click'));
    assert.match(calls[calls.length - 1], /page=2&pageSize=30/);

    page.act($ => $('#UploadAssetModal button:contains(Upload New)').trigger('click'));
    const picker = scope(page, '#UploadAssetModal');
    page.act(() => picker.onUploadFileSelected({ files: [new page.window.File(['png'], 'x.png', { type: 'image/png' })] }));
    page.act($ => $('#UploadAssetModalUploadTitle').val('  ').trigger('input'));
    page.act($ => $('#UploadAssetModal [data-testid="asset-picker-upload-submit"]').trigger('click'));
    assert.equal(page.text('#UploadAssetModal [role=alert]'), 'A Title is required.');
    page.act($ => $('#UploadAssetModal [data-testid="asset-picker-upload-cancel"]').trigger('click'));

    page.act($ => $('#UploadAssetModal [data-testid="asset-picker-thumb-2"]').trigger('click'));
    page.act($ => $('#UploadAssetModalAltTextOverride').val('Our ERP').trigger('input'));
    page.act($ => $('#UploadAssetModal [data-testid="asset-picker-insert-btn"]').trigger('click'));
    assert.deepEqual(chosen, [2, 'Our ERP']);
    assert.equal(calls.filter(c => Array.isArray(c)).length, 0);
});
