// The message types by name editor (Modals/MessageTypesByNameModal, on the stylesheet's page): the names of the message
// types the stylesheet serves that are not registered, for the page's messageTypesByNameManager, as
// listEditorModalController (ModalManager.js) edits them.
gallerelApp.controller('messageTypesByNameModalController', listEditorModalController({ Name: '' }, 'Name'));
