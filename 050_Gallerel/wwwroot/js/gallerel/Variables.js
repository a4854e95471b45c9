// Page-wide values of the web client: the address it is served under (the layout's data-base-url), which
// the page scripts put before their API routes.
var webClientBaseUrl = document.documentElement.getAttribute('data-base-url') || '/';
