const test = require('node:test');
const assert = require('node:assert');
const fs = require('fs');
const path = require('path');
const { open, collection, rendered } = require('./page');

// Issue 115 (items 6, 7): the helpers' icons drawn from Font Awesome Free, and IconHelper on every page's scope.
const fontAwesome = fs.readFileSync(path.resolve(__dirname, '../../../../050_Gallerel/node_modules/@fortawesome/fontawesome-free/js/all.js'), 'utf8');

// The icons inside selector as the layout's Font Awesome script draws them: each glyph's style and name, or 'missing'.
async function drawn(page, selector) {
    page.window.FontAwesomeConfig = { observeMutations: false };
    page.window.eval(fontAwesome);
    await page.window.FontAwesome.dom.i2svg({ node: page.window.document.body });
    return page.$(selector).find('svg').get().map(svg => svg.querySelector('.missing') ? 'missing ' + svg.dataset.icon : svg.dataset.prefix + ' ' + svg.dataset.icon);
}

test('the Services list\'s directions, the tags\' item types, the other helpers\' and the split editor\'s icons are drawn', async () => {
    const directions = [-2, -1, 0, 1, 2, 3, 4, 5, 6, 10, 11, 12, 13, 14, 15, 16];
    const services = open('services', $httpBackend => $httpBackend.whenGET(/^\/api\/Services\?/)
        .respond(collection(directions.map(d => ({ ServiceId: d + 3, Name: 'Service ' + d, Direction: d })))));
    services.flush();
    const directionIcons = await drawn(services, 'td.table-col-direction');
    assert.equal(directionIcons.length, 16);
    assert.deepEqual(directionIcons.filter(i => /^missing/.test(i)), []);

    const types = [4, 7, 10, 14, 19, 23, 24, 25, 28, 33, 34, 36, 39, 57, 58, 65, 66, 68, 69, 70, 74, 99];
    const tags = open('tags', $httpBackend => $httpBackend.whenGET(/^\/api\/Tags\/Search\?/)
        .respond(collection([0, 8, 16].map(i => ({ TagId: i, Name: 'tag ' + i, Usage: types.slice(i, i + 8).map(t => ({ ItemType: t, Id: t, Name: 'Item ' + t })) })))));
    tags.flush();
    // the other helpers' icons, each value, and the split editor's buttons (Parts/SplitEditor as the stylesheet page has it)
    const helpers = ['eventDirectionHelper', 'processingStateHelper', 'stylesheetTemplateTypeHelper', 'displayFieldTypeHelper', 'UserNotificationIconHelper'];
    const scope = tags.injector.get('$rootScope');
    tags.$('body').append(helpers.map(h => Array.from({ length: 70 }, (x, i) => '<span class="helper">' + scope[h].getIcon(i - 1) + '</span>').join('')).join('')
        + '<span class="helper">' + scope.eventDirectionHelper.getBizTalkIcon(1 << 12) + '</span>',
    new tags.window.DOMParser().parseFromString(rendered('stylesheet'), 'text/html').querySelector('[title="Edit in a larger window"]').closest('.split-editor'));
    const icons = await drawn(tags, '[ng-bind-html^="ConfigItemTypeHelper.getIcon"], .helper, .split-editor');
    assert.equal(tags.$('[ng-bind-html^="ConfigItemTypeHelper.getIcon"] svg').length, 22);
    assert.equal(tags.$('.split-editor svg').length, 6);
    assert.deepEqual(icons.filter(i => /^missing/.test(i)), []);
});

test('a component type\'s Font Awesome icon is shown on its page (IconHelper on the root scope)', () => {
    const type = open('componentType', $httpBackend => {
        $httpBackend.whenGET('/api/C4ComponentTypes/1').respond(collection([{ TypeId: 1, Name: 'Mail gateway', IconSource: 1, IconReference: 'fas fa-envelope' }]));
        $httpBackend.whenGET('/api/C4ComponentTypes/1/Usage').respond(collection([]));
    });
    type.flush();
    assert.equal(type.$('[data-testid="componenttype-detail-name"] [ng-bind-html] i').attr('class'), 'far fa-envelope');
});
