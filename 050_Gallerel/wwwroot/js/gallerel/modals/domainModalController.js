// The domains picker (Modals/DomainModal): picks domains (api/Domains) for the page's manager (an article's
// domainsManager ...), as pickerModalController (ModalManager.js) does.
gallerelApp.controller('domainModalController', pickerModalController('api/Domains', 'DomainId'));
