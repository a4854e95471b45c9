const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// The Custom Metadata that apply to an item's type: a text, a select and check boxes; the item holds a value of each.
const definitions = [
    { CustomMetaDataId: 7, Name: 'Cost centre', DataType: 0, RepositoryTypesRequired: 0, CustomValues: [] },
    { CustomMetaDataId: 8, Name: 'Criticality', DataType: 3, RepositoryTypesRequired: 0, CustomValues: [{ CustomValueId: 81, Value: 'Low' }, { CustomValueId: 82, Value: 'High' }] },
    { CustomMetaDataId: 9, Name: 'Channels', DataType: 5, RepositoryTypesRequired: 0, CustomValues: [{ CustomValueId: 91, Value: 'Web' }, { CustomValueId: 92, Value: 'EDI' }] }];
const held = [
    { CustomMetaDataId: 7, DataType: 0, CustomValues: [{ Value: 'CC-100' }] },
    { CustomMetaDataId: 8, DataType: 3, CustomValues: [{ CustomValueId: 82, Value: 'High' }] },
    { CustomMetaDataId: 9, DataType: 5, CustomValues: [{ CustomValueId: 91, Value: 'Web' }] }];
const sent = cmds => cmds.map(c => [c.CustomMetaDataId, c.CustomValues.map(v => v.CustomValueId || v.Value)]);

test('the article editor shows the article\'s custom metadata, and Save puts the changed values with the article', () => {
    const saved = [];
    const page = open('articleEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order flow', Slug: 'order-flow', ContentType: 0, CustomMetaDatas: held }]));
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection(definitions));
        $httpBackend.whenPUT('/api/Articles/4').respond((method, url, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    page.flush();
    const save = page.$('button[ng-click="save()"]').first();
    assert.equal(page.$('#cmdField_7').val(), 'CC-100');
    assert.equal(page.text('#cmdGroup_8 .ui-select-match-text'), 'High');
    assert.deepEqual(page.$('#cmdGroup_9 input[type=checkbox]').map((i, c) => c.checked).get(), [true, false]);
    assert.ok(save.prop('disabled'));
    page.act($ => $('#cmdField_7').val('CC-200').trigger('input'));
    page.act($ => $('#cmdCb_9_1').trigger('click'));
    page.act(() => save.trigger('click'));
    assert.deepEqual(sent(saved[0].CustomMetaDatas), [[7, ['CC-200']], [8, [82]], [9, [91, 92]]]);
});

test('a BPM\'s edit page shows its custom metadata, and a change goes to the BPM', () => {
    const page = open('bpmEdit', $httpBackend => {
        $httpBackend.whenGET('/api/BPMs/1').respond(collection([{ BPMId: 1, Name: 'Order to cash', CustomMetaDatas: held }]));
        $httpBackend.whenGET('/api/BPMs/CustomMetaDatas').respond(collection(definitions));
    });
    page.flush();
    assert.equal(page.$('#cmdField_7').val(), 'CC-100');
    page.act($ => $('#cmdField_7').val('').trigger('input'));
    const bpm = page.window.angular.element(page.$('[ng-controller=bpmController]')).scope().bpm;
    assert.deepEqual(sent(bpm.CustomMetaDatas), [[8, [82]], [9, [91]]]);
});

test('a C4 diagram\'s edit properties hold its custom metadata, which Save puts with the diagram', () => {
    const puts = [];
    const page = open('c4Diagram', $httpBackend => {
        $httpBackend.whenGET('/api/C4Diagrams/1').respond(collection([{ C4DiagramId: 1, C4DiagramSetId: 0, Name: 'Order context', DiagramState: 1, Nodes: [], Connectors: [], CustomMetaDatas: held }]));
        $httpBackend.whenGET('/api/C4Diagrams/1/mermaid').respond(200, 'C4Context\n  title Order context');
        $httpBackend.whenGET('/api/C4Diagrams/CustomMetaDatas').respond(collection(definitions));
        $httpBackend.whenPUT('/api/C4Diagrams/1').respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    page.flush();
    page.act($ => $('[data-testid="view-edit-properties-btn"]').trigger('click'));
    assert.equal(page.$('#cmdField_7').val(), 'CC-100');
    page.act($ => $('#cmdField_7').val('CC-400').trigger('input'));
    page.act($ => $('#c4EditPropertiesModal .modal-footer button:contains(Save)').first().trigger('click'));
    assert.deepEqual(sent(puts[0].CustomMetaDatas), [[7, ['CC-400']], [8, [82]], [9, [91]]]);
});

test('a snippet\'s edit page holds the Refresh from BizTalk options modal, which its manager opens', () => {
    const page = open('snippetEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order header', DocumentType: 1 }]));
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenGET('/api/C4/BizTalk/articles/4/options').respond({ ArticleId: 4, DocumentKind: 'BizTalk Building Block' });
    });
    page.flush();
    page.act(() => page.window.angular.element(page.$('[ng-controller=articleController]')).scope().bizTalkRefreshOptionsManager.open());
    assert.ok(page.$('#BizTalkRefreshOptionsModal').hasClass('show'));
    assert.equal(page.text('#BizTalkRefreshOptionsModal .modal-header'), 'Refresh from BizTalk with other options');
});

test('a BPM\'s edit page makes a new Custom Metadata inline: Save waits for a Name, then posts it for BPMs and shows the fields again', () => {
    const posts = [];
    let loads = 0;
    const page = open('allRightsBpmEdit', $httpBackend => {
        $httpBackend.whenGET('/api/BPMs/1').respond(collection([{ BPMId: 1, Name: 'Order to cash', CustomMetaDatas: held }]));
        $httpBackend.whenGET('/api/BPMs/CustomMetaDatas').respond(() => { loads++; return [200, collection(definitions)]; });
        $httpBackend.whenPOST('/api/CustomMetaDatas').respond((method, url, data) => { posts.push(JSON.parse(data)); return [201, collection([JSON.parse(data)])]; });
    });
    page.flush();
    page.act($ => $('[data-testid="cmd-add-btn"]').trigger('click'));
    const save = page.$('[data-testid="inline-cmd-save-btn"]');
    assert.ok(save.prop('disabled'));
    page.act($ => $('[data-testid="inline-cmd-definition-editor"] input[name=defName]').val('Owner').trigger('input'));
    page.act(() => save.trigger('click'));
    assert.deepEqual(posts.map(p => [p.Name, p.DataType, p.RepositoryTypes]), [['Owner', 0, 0x100]]);
    assert.equal(loads, 2);
    assert.ok(page.$('[data-testid="inline-cmd-definition-editor"]').hasClass('ng-hide'));
});
