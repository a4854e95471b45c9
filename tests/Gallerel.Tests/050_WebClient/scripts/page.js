// Opens a page that ClientScriptTests rendered (GALLEREL_PAGES) in jsdom, loads the scripts the layout links, in
// their GallerelBundles order (jQuery; Popper, Bootstrap, moment and Variables.js of the base bundle; then every
// userScripts file that is there), and starts gallerelApp on it (as the layout's ng-app would) with ngMock's $httpBackend, which `answer`
// sets up.
const fs = require('fs');
const path = require('path');
const client = path.resolve(__dirname, '../../../../050_Gallerel');
const { JSDOM } = require(path.join(client, 'node_modules/jsdom'));

const bundles = fs.readFileSync(path.join(client, 'src/Gallerel/WebClientCore/Bundles/GallerelBundles.cs'), 'utf8');
const userScripts = [...bundles.slice(bundles.indexOf('static string[] userScripts'), bundles.indexOf('static string[] repositoryScripts'))
    .matchAll(/"(\/?(?:js|lib)\/[^"]+)"/g)].map(m => m[1].replace('{_useMin}', '.min'));
const scripts = ['lib/jquery/jquery.min.js', 'lib/popper.js/umd/popper.min.js', 'lib/bootstrap/js/bootstrap.min.js', 'lib/moment.js/moment.min.js', 'js/gallerel/Variables.js', ...userScripts]
    .map(f => path.join(client, 'wwwroot', f)).filter(f => fs.existsSync(f))
    .concat(path.join(client, 'node_modules/angular-mocks/angular-mocks.js'));

function open(name, answer, stand) {
    const html = fs.readFileSync(path.join(process.env.GALLEREL_PAGES, name + '.html'), 'utf8').replace(/<script[^>]*><\/script>/g, '').replace(' ng-app="gallerelApp"', '');
    const dom = new JSDOM(html, { runScripts: 'outside-only', url: 'http://localhost/' });
    const window = dom.window;
    for (const file of scripts) window.eval(fs.readFileSync(file, 'utf8'));
    if (stand) stand(window);
    // ngMock's $httpBackend alone (the whole ngMock module would start the app on an element of its own).
    // A script's error fails the test instead of going to the console.
    window.angular.module('answers', []).config(['$provide', $provide => {
        $provide.decorator('$httpBackend', window.angular.mock.$httpBackendDecorator);
        $provide.value('$exceptionHandler', e => { throw e; });
    }])
        .run(['$httpBackend', answer]);
    const injector = window.angular.bootstrap(window.document.body, ['gallerelApp', 'answers']);
    const $httpBackend = injector.get('$httpBackend');
    return {
        window, injector, $httpBackend,
        $: window.jQuery,
        text: selector => window.jQuery(selector).text().replace(/\s+/g, ' ').trim(),
        // A user's change or click, then the calls it made answered.
        submit(selector) { window.document.querySelector(selector).dispatchEvent(new window.Event('submit', { cancelable: true })); },
        act(fn) { fn(window.jQuery); injector.get('$rootScope').$digest(); this.flush(); },
        flush() { try { $httpBackend.flush(); } catch (e) { if (!/No pending request/.test(e.message)) throw e; } }
    };
}

// Collection+JSON as the web client's API routes answer.
const collection = (items, total) => ({ Collection: { Items: items.map(d => ({ Data: d })), Pagination: { TotalNumberOfItemsAvailable: total ?? items.length } } });

// A page ClientScriptTests rendered, as it came.
const rendered = name => fs.readFileSync(path.join(process.env.GALLEREL_PAGES, name + '.html'), 'utf8');

module.exports = { open, collection, rendered };
