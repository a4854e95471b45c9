const test = require('node:test');
const assert = require('node:assert');
const fs = require('fs');
const path = require('path');
const { open, collection, rendered } = require('./page');

// The helpers' icons drawn from Font Awesome Free, and IconHelper on every page's scope.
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

// The permits', custom metadata's, map's, Full Details', Mermaid modal's and live tab's icons drawn from Font Awesome Free.
test('a role\'s permit pickers, the custom metadata, map and Full Details types, the Mermaid modal\'s types and the live tab\'s menu draw their icons', async () => {
    const role = open('role', $httpBackend => {
        $httpBackend.whenGET('/api/Roles/2').respond(collection([{ RoleId: 2, Name: 'Operators', Permissions: [{ ObjectType: 200, Permitted: true },
            { ObjectType: 210, ObjectId: 3, Permitted: true, Object: { Name: 'Queues' }, Permissions: [] }] }]));
        $httpBackend.whenGET(/^\/api\/Policies\/GetByRoleId/).respond(collection([]));
    });
    role.flush();
    role.act($ => $('a[ng-click="monitorLoad()"]').trigger('click'));
    role.act($ => $('.ui-select-container[ng-model="item.p2101.value"] .ui-select-toggle').first().trigger('click'));
    const permits = await drawn(role, '.ui-select-container[ng-model="item.p2101.value"]');
    assert.deepEqual(permits, ['fas minus', 'fas check', 'fas ban', 'fas minus']);

    const contracts = open('allRightsContracts', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Contracts\?/).respond(collection([{ ContractId: 1, Name: 'Order contract', TransportContract: { TransportContractId: 3, Name: 'Orders over FILE' } }]));
        $httpBackend.whenGET('/api/C4ComponentTypes?numberOfItems=-1&page=-1').respond(collection([]));
        $httpBackend.whenGET(/^\/api\/Mapify\/Relations\?/).respond(collection([{ Nodes: [{ Id: 'TransportContract_3', Label: 'Orders over FILE', Type: 'TransportContract' }], Edges: [] }]));
    }, window => { window.mermaid = { render: () => Promise.resolve({ svg: '<svg></svg>' }) }; });
    contracts.flush();
    contracts.act($ => $('a[ng-click^="openMermaidModal(MapTypeEnum.TransportContract"]').trigger('click'));
    // each custom metadata repository type's and data type's icon, each map type's and each Full Details type's
    const scope = contracts.injector.get('$rootScope'), span = html => '<span class="helper">' + html + '</span>';
    contracts.$('body').append(Object.keys(contracts.window.CustomMetaDataRepositoryTypeHelper.types).map(t => span(scope.CustomMetaDataRepositoryTypeHelper.getIcon(t))).join('')
        + Array.from({ length: 18 }, (x, i) => span(scope.CustomMetaDataHelper.getIcon(i))).join('')
        + Object.keys(contracts.window.MapHelper.icons).concat(0).map(t => span(contracts.window.MapHelper.getIcon(t))).join('')
        + contracts.injector.get('EntityViewRegistry').types.map(t => span(t.iconHtml)).join(''));
    const icons = await drawn(contracts, '#MermaidModal .modal-title, #MermaidModal .mermaid-diagram-type-toggle, #MermaidModal [data-diagram-type], .helper');
    assert.equal(contracts.$('.helper svg').length, 16 + 18 + 15 + 10);
    assert.equal(contracts.$('#MermaidModal [data-diagram-type] svg').length, contracts.window.MermaidDiagramTypes.list.length);
    assert.deepEqual(icons.filter(i => /^missing/.test(i)), []);

    const live = open('monitorViewColumns', $httpBackend => {
        $httpBackend.whenGET('/localapi/MonitorViews/1/Resources?filter=&numberOfItems=1000&page=1').respond(collection([
            { ResourceId: 5, Name: 'ERP inbound queue', StatusCode: 2, MonitorAgent: { Name: 'MSMQ agent', IsSupportingMetrics: true }, Category: { Name: 'Queue' } }]));
        $httpBackend.whenGET('/api/Resources/5/Actions?monitorViewId=1').respond(collection([{ Name: 'purge', DisplayName: 'Purge queue' }]));
    });
    live.flush();
    live.act($ => $('#MonitorViewLiveTab tbody tr button:contains(Action)').trigger('click'));
    assert.deepEqual(await drawn(live, '#MonitorViewLiveTab tbody tr .dropdown-menu'), ['fas code-commit', 'fas bolt-lightning', 'fas triangle-exclamation', 'fas chart-line']);
});
