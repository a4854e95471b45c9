// The categories picker (Modals/CategoryModal, on the article editor): picks categories (api/Categories) for the page's
// categoriesManager, as pickerModalController (ModalManager.js) does.
gallerelApp.controller('categoryModalController', pickerModalController('api/Categories', 'CategoryId'));
