// A Dynamic C4 diagram's Sequence, the Mermaid logo's size, and the C4 diagrams table's Show Diagram in Mermaid.
const test = require('node:test');
const assert = require('node:assert');
const { open, collection, answered } = require('./page');

test('a Dynamic diagram\'s Sequence draws its numbered steps as a Mermaid sequence diagram, its logo the size of an icon', () => {
    const markups = [];
    const page = open('c4Diagram', $httpBackend => {
        $httpBackend.whenGET('/api/C4Diagrams/1').respond(collection([{ C4DiagramId: 1, Name: 'Order steps', DiagramType: 4 }]));
        $httpBackend.whenGET('/api/C4Diagrams/1/mermaid').respond('C4Dynamic');
        $httpBackend.whenGET('/api/C4Diagrams/1/Sequence').respond(collection([{ Participants: [{ Id: 'n1', Name: 'Web shop' }, { Id: 'n2', Name: 'ERP' }],
            Steps: [{ Number: 1, FromId: 'n1', ToId: 'n2', Label: 'Places order' }, { Number: 2, FromId: 'n2', ToId: 'n1', Label: 'Confirms' }] }]));
        $httpBackend.whenGET(/^\/api\//).respond(collection([]));
    });
    page.flush();
    page.window.mermaid.render = (id, markup) => { markups.push(markup); return Promise.resolve({ svg: '<svg></svg>' }); };
    page.act($ => $('[data-testid="c4-open-sequence-btn"]').trigger('click'));
    assert.equal(markups[0], 'sequenceDiagram\n    participant n1 as Web shop\n    participant n2 as ERP\n    n1->>n2: 1. Places order\n    n2->>n1: 2. Confirms');
    page.window.document.head.insertAdjacentHTML('beforeend', '<style>' + answered.text('gallerelstyle.css') + '</style>');
    assert.equal(page.window.getComputedStyle(page.$('[data-testid="c4-open-sequence-btn"] img')[0]).height, '14px');
});

test('a C4 diagrams row\'s Show Diagram in Mermaid draws the diagram\'s own markup', () => {
    const markups = [];
    const page = open('c4DiagramsAdmin', $httpBackend => {
        $httpBackend.whenGET(/^permissions-table\//).respond(200, '');
        $httpBackend.whenGET(/^\/api\/C4Diagrams\?/).respond(collection([{ C4DiagramId: 1, C4DiagramSetId: 1, Name: 'Order context', DiagramState: 1 }]));
        $httpBackend.whenGET('/api/C4Diagrams/1/mermaid').respond('C4Context\n  title Order context');
        $httpBackend.whenGET(/^\/api\//).respond(collection([]));
    }, window => { window.mermaid = { render: (id, markup) => { markups.push(markup); return Promise.resolve({ svg: '<svg></svg>' }); } }; });
    page.flush();
    page.act($ => $('tr[ng-repeat^="diagram in $data"] a:contains(Show Diagram in Mermaid)').trigger('click'));
    assert.deepEqual([page.text('#MermaidModal .modal-title'), markups], ['Order context', ['C4Context\n  title Order context']]);
});
