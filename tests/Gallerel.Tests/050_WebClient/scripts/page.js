// Opens a page that ClientScriptTests rendered (GALLEREL_PAGES) in jsdom, runs the script bundles the web client
// served for it (jQuery, base and user: GallerelBundles' lists as WebOptimizer joins them; `stand` may then replace
// an outside library), and starts gallerelApp on it, as the layout's ng-app would, with ngMock's $httpBackend, which
// `answer` sets up.
const fs = require('fs');
const path = require('path');
const client = path.resolve(__dirname, '../../../../050_Gallerel');
const { JSDOM } = require(path.join(client, 'node_modules/jsdom'));

const pages = process.env.GALLEREL_PAGES;
const scripts = ['jquery.js', 'scripts.js', 'GallerelScripts.js'].map(f => path.join(pages, f))
    .concat(path.join(client, 'node_modules/angular-mocks/angular-mocks.js'));

function open(name, answer, stand) {
    const page = fs.readFileSync(path.join(pages, name + '.html'), 'utf8');
    // The repository and administration bundles where the page links them.
    const bundles = ['GallerelScriptsRepository.js', 'GallerelScriptsAdmin.js'].filter(f => page.includes('/weboptimizer/js/' + f)).map(f => path.join(pages, f));
    const html = page.replace(/<script[^>]*><\/script>/g, '').replace(' ng-app="gallerelApp"', '');
    const dom = new JSDOM(html, { runScripts: 'outside-only', url: 'http://localhost/', pretendToBeVisual: true }); // visual: Bootstrap's dropdowns (Popper) ask for animation frames
    const window = dom.window;
    for (const file of scripts.concat(bundles)) window.eval(fs.readFileSync(file, 'utf8'));
    // npm's Mermaid (the layout's bundle of its own) where the page holds Mermaid markup: run as the browser runs a script
    // (its top-level var is then a global), with the text sizes jsdom does not lay out.
    if (page.includes('class="mermaid"')) {
        window.SVGElement.prototype.getBBox = function () { return { x: 0, y: 0, width: 8 * this.textContent.length, height: 16 }; };
        window.SVGElement.prototype.getComputedTextLength = function () { return 8 * this.textContent.length; };
        require('vm').runInContext(fs.readFileSync(path.join(pages, 'mermaid.js'), 'utf8'), dom.getInternalVMContext());
    }
    // CodeMirror where the page links it (the repository and log pages: an article compare's side by side panes, the raw
    // message editor), with the text measures jsdom does not lay out.
    if (page.includes('/weboptimizer/js/codemirror.js')) {
        window.Range.prototype.getBoundingClientRect = () => ({ left: 0, right: 0, top: 0, bottom: 0, width: 0, height: 0 });
        window.Range.prototype.getClientRects = () => ({ length: 0, item: () => null });
        window.eval(fs.readFileSync(path.join(pages, 'codemirror.js'), 'utf8'));
    }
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
        submit(selector) { window.document.querySelector(selector).dispatchEvent(new window.Event('submit', { cancelable: true })); },
        // A user's change or click, then the calls it made answered.
        act(fn) { fn(window.jQuery); injector.get('$rootScope').$digest(); this.flush(); },
        flush() { try { $httpBackend.flush(); } catch (e) { if (!/No pending request/.test(e.message)) throw e; } }
    };
}

// Collection+JSON as the web client's API routes answer.
const collection = (items, total) => ({ Collection: { Items: items.map(d => ({ Data: d })), Pagination: { TotalNumberOfItemsAvailable: total ?? items.length } } });

// A page ClientScriptTests rendered, as it came.
const rendered = name => fs.readFileSync(path.join(pages, name + '.html'), 'utf8');

// What one of the web client's JSON routes answered (ClientScriptTests fetched it), parsed.
const answered = name => JSON.parse(fs.readFileSync(path.join(pages, name), 'utf8'));
// and as it came.
answered.text = name => fs.readFileSync(path.join(pages, name), 'utf8');

// The styles bundle on the page, and whether element a is drawn over element b where both lie: jsdom lays nothing out, so
// as the browser decides it for two elements of the page's root stacking context, by their position, z-index and order.
const styled = page => page.window.document.head.insertAdjacentHTML('beforeend', '<style>' + answered.text('gallerelstyle.css') + '</style>');
function over(page, a, b) {
    const z = e => { const s = page.window.getComputedStyle(e); return s.position === 'static' ? -Infinity : (parseInt(s.zIndex, 10) || 0); };
    return z(a) > z(b) || (z(a) === z(b) && !!(b.compareDocumentPosition(a) & page.window.Node.DOCUMENT_POSITION_FOLLOWING));
}

// A landscape page with the page's own bundle (the jsPlumb Toolkit's stand-in) and the landscape templates as served.
function landscape(name, answer) {
    return open(name, $httpBackend => {
        for (const type of ['System', 'Service', 'Contract', 'Relation'])
            $httpBackend.whenGET('/Repository/IntegrationLandscapeTemplate?type=' + type.toLowerCase()).respond(rendered('landscape' + type));
        answer($httpBackend);
    }, window => window.eval(fs.readFileSync(path.join(pages, 'jsplumbtoolkit.js'), 'utf8')));
}

module.exports = { open, collection, rendered, answered, landscape, styled, over };
