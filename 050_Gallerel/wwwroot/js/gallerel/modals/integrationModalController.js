// The integrations picker (Modals/IntegrationModal): picks integrations (api/Integrations) for the page's
// integrationsManager, as pickerModalController (ModalManager.js) does.
gallerelApp.controller('integrationModalController', pickerModalController('api/Integrations', 'IntegrationId'));
