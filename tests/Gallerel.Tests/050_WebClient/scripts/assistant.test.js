const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// SignalR's client as far as assistantHub uses it: the hub's stream answers in two pieces.
function hub(window, calls) {
    window.signalR = {
        HubConnectionBuilder: function () {
            this.withUrl = url => { calls.push(['url', url]); return this; };
            this.withAutomaticReconnect = () => this;
            this.build = () => ({
                start: () => Promise.resolve(),
                stream: (...args) => {
                    calls.push(args);
                    return { subscribe: s => { s.next('Three queues '); s.next('are in error.'); s.complete(); } };
                }
            });
        }
    };
}

test('the assistant sends a message through the hub and shows the reply; an empty message is refused', async () => {
    const calls = [];
    const page = open('dashboard', $httpBackend => {
        $httpBackend.whenGET(/.*/).respond(collection([]));
    }, window => hub(window, calls));
    page.flush();
    page.act($ => $('.assistant-toggle').trigger('click'));
    assert.ok(!page.$('.assistant-drawer').hasClass('ng-hide'));

    page.act(() => page.submit('form[name=assistantForm]'));
    const required = () => page.$('.assistant-drawer .invalid-feedback');
    assert.equal(required().text().trim(), 'A message is required');
    assert.ok(!required().hasClass('ng-hide'));
    assert.equal(calls.length, 0);

    page.act($ => {
        $('textarea[name=message]').val('Which queues are in error?').trigger('input');
        page.submit('form[name=assistantForm]');
    });
    await new Promise(resolve => setTimeout(resolve, 10));
    page.injector.get('$rootScope').$digest();
    assert.deepEqual(calls[0], ['url', '/hubs/mcpchat']);
    assert.equal(calls[1][0], 'Chat');
    assert.match(calls[1][1], /^[0-9a-f]{32}$/);
    assert.equal(calls[1][2], 'Which queues are in error?');
    assert.deepEqual(page.$('.assistant-turn').map((i, e) => e.textContent).get(), ['Which queues are in error?', 'Three queues are in error.']);
    assert.ok(required().hasClass('ng-hide'));
});
