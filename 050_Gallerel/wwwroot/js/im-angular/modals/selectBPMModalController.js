// The sub-process picker of a BPM's designer (Modals/Repository/SelectBPMModal): the BPMs of api/BPMs, as the service
// picker lists the services (selectServiceModalController.js).
gallerelApp.controller('selectBPMModalController', selectRepositoryItemModal('api/BPMs', 'BPMId'));
