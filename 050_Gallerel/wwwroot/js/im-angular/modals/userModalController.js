// The users picker (Modals/UserModal, on the role page with Windows sign-in): picks users (api/Users) for the page's
// usersManager, as pickerModalController (ModalManager.js) does.
gallerelApp.controller('userModalController', pickerModalController('api/Users', 'UserId'));
