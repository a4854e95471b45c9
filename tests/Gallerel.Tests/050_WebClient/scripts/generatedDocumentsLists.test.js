const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// The BizTalk wizard's run links list that run's documents; the Document Profiles list's Add
// Article using this Profile.
const list = (name, address, asked) => open(name, $httpBackend => {
    $httpBackend.whenGET(/^\/api\/Articles\?/).respond((method, url) => { asked.push(url); return [200, collection([{ ArticleId: 31, Title: 'Integration profile', IsDeleted: false }])]; });
    $httpBackend.whenGET(/^\/api\/Articles\/Revisions\/Counts/).respond(collection([]));
}, window => window.history.replaceState(null, '', address));

test('the wizard\'s Show the Building Blocks of this run lists the Snippets of that run', () => {
    const asked = [];
    list('snippets', '/Repository/Snippets?generationRun=5f0c6a4e-1b2d-4c3e-9f00-000000000001', asked).flush();
    assert.match(asked[0], /documentType=1/);
    assert.match(asked[0], /generationRun=5f0c6a4e-1b2d-4c3e-9f00-000000000001/);
});

test('a Document Profile\'s row adds an Article using that profile', () => {
    const page = list('documentProfiles', '/Repository/DocumentProfiles', []);
    page.flush();
    assert.match(page.$('a:contains(Add Article using this Profile)').attr('href') || '', /\/Repository\/Article\/add\?profileId=31$/);
});
