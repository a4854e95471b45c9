// Puts each third-party file that GallerelBundles lists at its wwwroot path, from the npm packages of
// package.json (node_modules). Run by the csproj target CopyClientLibraries after `npm ci`.
// A listed library that npm doesn't serve, or that no built view or script uses, is not here (README).
const fs = require('fs');
const path = require('path');

const nm = path.join(__dirname, 'node_modules');
const cm = 'codemirror/';
const files = {
    // jQueryFiles
    'lib/jquery/jquery.min.js': 'jquery/dist/jquery.min.js',
    'lib/toastr.js/toastr.min.js': 'toastr/build/toastr.min.js',
    'lib/jquery.fileDownload/jquery.fileDownload.min.js': 'jquery-file-download/src/Scripts/jquery.fileDownload.js',
    'js/jquery.floatThead/jquery.floatThead.min.js': 'floatthead/dist/jquery.floatThead.min.js',
    'lib/jqueryui/jquery-ui.min.js': 'jquery-ui-dist/jquery-ui.min.js',
    // baseScripts
    'lib/popper.js/umd/popper.min.js': 'popper.js/dist/umd/popper.min.js',
    'lib/bootstrap/js/bootstrap.min.js': 'bootstrap/dist/js/bootstrap.min.js',
    'js/jsTree/jstree.min.js': 'jstree/dist/jstree.min.js',
    'lib/moment.js/moment.min.js': 'moment/min/moment.min.js',
    'js/daterangepicker/daterangepicker.min.js': 'daterangepicker/daterangepicker.js',
    'js/gallerel/vis-data/vis-data.min.js': 'vis-data/peer/umd/vis-data.min.js',
    'js/vis-timeline-graph2d/vis-timeline-graph2d.min.js': 'vis-timeline/peer/umd/vis-timeline-graph2d.min.js',
    'js/base64/base64.min.js': 'js-base64/base64.min.js',
    'lib/javascript-detect-element-resize/detect-element-resize.min.js': 'javascript-detect-element-resize/detect-element-resize.js',
    'lib/summernote/summernote-bs4.min.js': 'summernote/dist/summernote-bs4.min.js',
    'lib/mustache.js/mustache.min.js': 'mustache/mustache.min.js',
    'lib/d3/d3.min.js': 'd3/dist/d3.min.js',
    // ScriptChartJs, ScriptFontAwesomeJs
    'lib/Chart.js/chart.min.js': 'chart.js/dist/chart.min.js',
    'js/fontawesome/all.min.js': '@fortawesome/fontawesome-free/js/all.min.js',
    // ScriptMermaidJs
    'lib/mermaid/mermaid.min.js': 'mermaid/dist/mermaid.min.js',
    // Mermaid's logo on its buttons and menu entries (api/icons/mermaid/mermaid/mermaid.live.logo.svg, which Program maps here)
    'lib/icons/mermaid/mermaid/mermaid.live.logo.svg': 'simple-icons/icons/mermaid.svg',
    // userScripts
    'lib/angular.js/angular.min.js': 'angular/angular.min.js',
    'lib/angular-sanitize/angular-sanitize.min.js': 'angular-sanitize/angular-sanitize.min.js',
    'lib/angular-cookies/angular-cookies.min.js': 'angular-cookies/angular-cookies.min.js',
    'lib/angular-resource/angular-resource.min.js': 'angular-resource/angular-resource.min.js',
    'lib/angular-animate/angular-animate.min.js': 'angular-animate/angular-animate.min.js',
    'js/angular-bind-html-compile/angular-bind-html-compile.min.js': 'angular-bind-html-compile/angular-bind-html-compile.min.js',
    'lib/angular-ui-bootstrap/ui-bootstrap-tpls.min.js': 'angular-ui-bootstrap/dist/ui-bootstrap-tpls.js',
    'lib/angular-gridster/angular-gridster.min.js': 'angular-gridster/dist/angular-gridster.min.js',
    'lib/angular-summernote/angular-summernote.min.js': 'angular-summernote/dist/angular-summernote.min.js',
    'js/ng/ng-file-upload-shim.min.js': 'ng-file-upload/dist/ng-file-upload-shim.min.js',
    'js/ng/ng-file-upload.min.js': 'ng-file-upload/dist/ng-file-upload.min.js',
    'lib/angular-ui-slider/slider.min.js': 'angular-ui-slider/src/slider.js',
    'lib/angularjs-slider/rzslider.min.js': 'angularjs-slider/dist/rzslider.min.js',
    'js/select/select.es5.js': 'ui-select/dist/select.js',
    'js/ng/ng-table.min.js': 'ng-table/bundles/ng-table.min.js',
    'lib/angular-ui-sortable/sortable.min.js': 'angular-ui-sortable/dist/sortable.min.js',
    'lib/angular-ui-codemirror/ui-codemirror.min.js': 'angular-ui-codemirror/src/ui-codemirror.js',
    'lib/jsdiff/diff.min.js': 'diff/dist/diff.min.js',
    'lib/microsoft-signalr/signalr.min.js': '@microsoft/signalr/dist/browser/signalr.min.js',
    // repositoryScripts
    'lib/jszip/jszip.min.js': 'jszip/dist/jszip.min.js',
    // JsPlumbtoolkit: the Toolkit's stand-in (no registry serves the Toolkit), from stubs/jsplumbtoolkit
    'js/jsPlumb/jsplumbtoolkit.min.js': '../../stubs/jsplumbtoolkit/jsplumbtoolkit.min.js',
    // CodeMirrorJsFiles
    'lib/codemirror/codemirror.min.js': cm + 'lib/codemirror.js',
    'js/codemirror/addon/cm-show-invisibles/show-invisibles.min.js': 'cm-show-invisibles/lib/show-invisibles.js',
    // BaseStyles, CodeMirrorCSSFiles
    'lib/angular-gridster/angular-gridster.min.css': 'angular-gridster/dist/angular-gridster.min.css',
    'css/select/select.min.css': 'ui-select/dist/select.min.css',
    'lib/jqueryui/jquery-ui.min.css': 'jquery-ui-dist/jquery-ui.min.css',
    'css/ng-table/ng-table.css': 'ng-table/bundles/ng-table.css',
    'css/vis-timeline-graph2d/vis-timeline-graph2d.min.css': 'vis-timeline/styles/vis-timeline-graph2d.min.css',
    'lib/angularjs-slider/rzslider.min.css': 'angularjs-slider/dist/rzslider.min.css',
    'lib/summernote/summernote-bs4.min.css': 'summernote/dist/summernote-bs4.min.css',
    'lib/toastr.js/toastr.min.css': 'toastr/build/toastr.min.css',
    'lib/codemirror/codemirror.min.css': cm + 'lib/codemirror.css',
};
// CodeMirror's modes and add-ons keep their package paths: lib/codemirror/X.min.js from codemirror/X.js.
for (const f of ['mode/javascript/javascript', 'mode/sql/sql', 'mode/xml/xml', 'mode/markdown/markdown',
    'addon/edit/matchbrackets', 'addon/hint/show-hint', 'addon/hint/javascript-hint', 'addon/hint/xml-hint',
    'addon/display/rulers', 'addon/display/autorefresh', 'addon/display/fullscreen', 'addon/dialog/dialog',
    'addon/scroll/annotatescrollbar', 'addon/search/jump-to-line', 'addon/search/matchesonscrollbar',
    'addon/search/search', 'addon/search/searchcursor', 'addon/fold/foldcode', 'addon/fold/foldgutter',
    'addon/fold/brace-fold', 'addon/fold/comment-fold', 'addon/fold/indent-fold', 'addon/fold/markdown-fold',
    'addon/fold/xml-fold', 'addon/merge/merge'])
    files[`lib/codemirror/${f}.min.js`] = cm + f + '.js';
for (const f of ['addon/dialog/dialog', 'addon/display/fullscreen', 'addon/search/matchesonscrollbar',
    'addon/hint/show-hint', 'addon/fold/foldgutter', 'addon/merge/merge'])
    files[`lib/codemirror/${f}.min.css`] = cm + f + '.css';

const wwwroot = path.join(__dirname, 'wwwroot');
for (const [to, from] of Object.entries(files)) {
    const target = path.join(wwwroot, to);
    fs.mkdirSync(path.dirname(target), { recursive: true });
    fs.copyFileSync(path.join(nm, from), target);
}
// BaseStyles' gallerel.min.css carries Bootstrap (the version of the bundles' bootstrap.min.js), which the markup's
// classes, modals and dropdowns need, followed by Gallerel's own rules (gallerel.css).
const bootstrapCss = fs.readFileSync(path.join(nm, 'bootstrap/dist/css/bootstrap.min.css'), 'utf8').replace(/\/\*# sourceMappingURL=.*\*\/\s*$/, '');
fs.writeFileSync(path.join(wwwroot, 'css/gallerel/gallerel.min.css'), bootstrapCss + '\n' + fs.readFileSync(path.join(wwwroot, 'css/gallerel/gallerel.css'), 'utf8'));
// EJ2 (baseScripts' ej2.min.js, BaseStyles' fluent.min.css): npm's ej2-diagrams and the EJ2 packages it needs, their
// browser builds (each adds itself to the global `ej`) joined in the order they need each other, and their Fluent styles.
const ej2 = ['base', 'data', 'buttons', 'popups', 'splitbuttons', 'inputs', 'lists', 'navigations', 'diagrams'].map(p => `@syncfusion/ej2-${p}`);
const noMap = text => text.replace(/\/\/# sourceMappingURL=.*\s*$/, '');
fs.mkdirSync(path.join(wwwroot, 'js/ej2'), { recursive: true });
fs.writeFileSync(path.join(wwwroot, 'js/ej2/ej2.min.js'), ej2.map(p => noMap(fs.readFileSync(path.join(nm, p, `dist/global/${p.slice(11)}.min.js`), 'utf8'))).join('\n'));
fs.mkdirSync(path.join(wwwroot, 'css/ej2/styles'), { recursive: true });
fs.writeFileSync(path.join(wwwroot, 'css/ej2/styles/fluent.min.css'), ej2.filter(p => !p.endsWith('-data')).map(p => fs.readFileSync(path.join(nm, p, 'styles/fluent.css'), 'utf8')).join('\n'));
// CodeMirror's merge add-on takes diff_match_patch as a browser global: npm's file without its CommonJS export lines.
fs.mkdirSync(path.join(wwwroot, 'lib/diff-match-patch'), { recursive: true });
fs.writeFileSync(path.join(wwwroot, 'lib/diff-match-patch/diff_match_patch.js'),
    fs.readFileSync(path.join(nm, 'diff-match-patch/index.js'), 'utf8').replace(/^module\.exports.*$/gm, ''));
// The icon picker's Font Awesome and Mermaid sets, as catalogues by category (lib/icons/*.json): Font Awesome's free
// icons with their labels and style (icon-families.json) in the categories of categories.yml, the brand icons no
// category names under Brands; Mermaid's architecture icons (cloud, database, disk, internet, server) as SVGs.
const fa = path.join(nm, '@fortawesome/fontawesome-free/metadata'), families = require(path.join(fa, 'icon-families.json'));
const faIcons = {}, faCategories = [];
for (const [name, icon] of Object.entries(families)) {
    const styles = icon.familyStylesByLicense.free.map(s => s.style);
    faIcons[name] = [icon.label, styles.includes('brands') ? 'fab' : styles.includes('solid') ? 'fas' : 'far'];
}
for (const line of fs.readFileSync(path.join(fa, 'categories.yml'), 'utf8').split('\n')) {
    let m;
    if ((m = /^'?([^' ][^']*?)'?:\s*$/.exec(line))) faCategories.push({ slug: m[1], label: m[1], icons: [] });
    else if ((m = /^ {4}- '?([^']+?)'?\s*$/.exec(line))) faCategories[faCategories.length - 1].icons.push(m[1]);
    else if ((m = /^ {2}label: '?(.+?)'?\s*$/.exec(line))) faCategories[faCategories.length - 1].label = m[1];
}
const categorised = new Set([].concat(...faCategories.map(c => c.icons)));
faCategories.push({ slug: 'brands', label: 'Brands', icons: Object.keys(faIcons).filter(name => !categorised.has(name) && faIcons[name][1] === 'fab') });
const mermaidChunks = path.join(nm, 'mermaid/dist/chunks/mermaid.core');
const architecture = fs.readFileSync(path.join(mermaidChunks, fs.readdirSync(mermaidChunks).find(f => /^architectureDiagram-.*\.mjs$/.test(f))), 'utf8');
const [, wrapStart, wrapEnd] = /var wrapIcon = [^`]*`([^`]*)\$\{icon\}([^`]*)`/.exec(architecture);
const mermaidIcons = [...architecture.matchAll(/(\w+): \{\s*body: wrapIcon\(\s*'([^']+)'/g)]
    .map(([, name, body]) => ({ name, svg: '<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 80 80">' + wrapStart + body + wrapEnd + '</svg>' }));
fs.mkdirSync(path.join(wwwroot, 'lib/icons'), { recursive: true });
fs.writeFileSync(path.join(wwwroot, 'lib/icons/fontawesome.json'), JSON.stringify({ categories: faCategories, icons: faIcons }));
fs.writeFileSync(path.join(wwwroot, 'lib/icons/mermaid.json'), JSON.stringify({ categories: [{ slug: 'architecture', label: 'Architecture', icons: mermaidIcons }] }));
// Each Mermaid icon also as its file, lib/icons/mermaid/architecture/<name>.svg: the address a picked icon's reference
// names (icons/mermaid/architecture/<name>.svg), which Program maps api/icons/mermaid/... and icons/resolve to.
fs.mkdirSync(path.join(wwwroot, 'lib/icons/mermaid/architecture'), { recursive: true });
for (const icon of mermaidIcons) fs.writeFileSync(path.join(wwwroot, 'lib/icons/mermaid/architecture', icon.name + '.svg'), icon.svg);
console.log(`copy-libs: ${Object.keys(files).length + 5} files under wwwroot`);
