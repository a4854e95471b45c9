const test = require('node:test');
const assert = require('node:assert');
const { open, collection, answered } = require('./page');

test('the styles bundle hides a page\'s modal dialogs and dropdown menus until they are opened', () => {
    const page = open('tags', $httpBackend => $httpBackend.whenGET(/^\/api\/Tags\/Search\?/).respond(collection([{ TagId: 1, Name: 'orders' }])));
    page.flush();
    page.window.document.head.insertAdjacentHTML('beforeend', '<style>' + answered.text('gallerelstyle.css') + '</style>');
    const display = element => page.window.getComputedStyle(element).display;
    assert.equal(display(page.$('#ConfirmModalDelete')[0]), 'none');
    assert.equal(display(page.$('tr[ng-repeat^="tag in $data"] .dropdown-menu')[0]), 'none');
    page.window.jQuery('#ConfirmModalDelete').modal('show');
    assert.equal(display(page.$('#ConfirmModalDelete')[0]), 'block');
});
