const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('the message page\'s Resend opens the Resend Message modal, which resends this event', () => {
    let posted;
    const page = open('viewDetails', $httpBackend => {
        $httpBackend.whenPOST('/api/Message/Resend?logViewId=1&useOriginalFilenames=false').respond((method, url, data) => {
            posted = JSON.parse(data);
            return [200, collection([{ StatusOk: true, Message: 'Sent to orders.out' }])];
        });
    });
    page.act($ => $('button[ng-click^="openResendMessage"]').trigger('click'));
    assert.ok(page.$('#ResendMessageModal').hasClass('show'));
    assert.match(page.text('#ResendMessageModal .modal-body'), /Resend 1 message/);
    page.act($ => $('#ResendMessageModal button:contains(Resend)').trigger('click'));
    assert.deepEqual(posted, [{ EventId: '00000000-0000-0000-0000-000000000001', LogDatabaseId: 1, Comment: '' }]);
    assert.equal(page.text('#ResendMessageModal li'), 'Resent: Sent to orders.out');
});
