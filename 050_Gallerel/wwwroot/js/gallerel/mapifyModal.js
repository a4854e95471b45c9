// The Mapify modal's renderer (an ES module the Blazor component Components/MapifyModal imports): an item's relations
// from api/Mapify/Relations (through the web client's api proxy), or a graph handed over as JSON, drawn with d3 (the
// base bundle's) as a force layout: the items as circles with their type's Font Awesome glyph or their custom icon,
// the relations as arrows with their labels; drag pins an item (double-click frees it), the wheel zooms. Each
// initialize answers what MapifyGraphResult reads; an error is answered as its ErrorMessage, not thrown.
const graphs = {};
const baseUrl = () => window.webClientBaseUrl || '/';
// The circles' colours, one a type in the graph.
const typeColors = ['#4e79a7', '#f28e2b', '#59a14f', '#b07aa1', '#76b7b2', '#edc948', '#9c755f', '#bab0ac'];

export function registerMapifyBridge(dotNetRef) {
    window.gallerelMapifyBridge = dotNetRef;
}

export function unregisterMapifyBridge() {
    delete window.gallerelMapifyBridge;
}

export async function initializeMapifyGraph(svgId, entityType, entityId, depth, relationLimit) {
    const query = new URLSearchParams({ entityType, entityId, depth, relationLimit });
    let answer;
    try {
        const response = await fetch(baseUrl() + 'api/Mapify/Relations?' + query, { credentials: 'same-origin', headers: { Accept: 'application/json' } });
        answer = await response.json().catch(() => null);
        const error = answer && answer.Collection && answer.Collection.Error;
        if (!response.ok || error) return { errorMessage: (error && error.Message) || 'The relations could not be loaded (' + response.status + ').' };
    } catch (e) {
        return { errorMessage: 'The relations could not be loaded: ' + e.message };
    }
    const item = answer.Collection.Items && answer.Collection.Items[0];
    return draw(svgId, (item && item.Data) || { Nodes: [], Edges: [] }, entityType + '_' + entityId, relationLimit);
}

export function initializeMapifyGraphFromData(svgId, graphJson, entityType, entityId, depth, relationLimit) {
    let graph;
    try {
        graph = JSON.parse(graphJson || '{}');
    } catch (e) {
        return { errorMessage: 'The graph is not JSON: ' + e.message };
    }
    return draw(svgId, graph, entityType + '_' + entityId, null);
}

// Nodes and Edges as the Web API names them, or in camel case as a page may hand them over.
function read(graph) {
    const pick = (o, name) => o[name] !== undefined ? o[name] : o[name[0].toLowerCase() + name.slice(1)];
    const nodes = (pick(graph, 'Nodes') || []).map(n => ({ id: String(pick(n, 'Id')), label: pick(n, 'Label') || '', type: pick(n, 'Type') || '', isDeleted: !!pick(n, 'IsDeleted'),
        description: pick(n, 'Description'), iconSource: pick(n, 'IconSource'), iconReference: pick(n, 'IconReference') }));
    const ids = new Set(nodes.map(n => n.id));
    const edges = (pick(graph, 'Edges') || []).map(e => ({ source: String(pick(e, 'Source')), target: String(pick(e, 'Target')), label: pick(e, 'Label') || '' }))
        .filter(e => ids.has(e.source) && ids.has(e.target));
    return { nodes, edges, description: pick(graph, 'FocalDescription'), webSite: pick(graph, 'FocalWebSite') };
}

function draw(svgId, graph, focalId, relationLimit) {
    destroyMapifyGraph(svgId);
    const element = document.getElementById(svgId);
    if (!element) return { errorMessage: 'The diagram has no place to be drawn.' };
    if (!window.d3) return { errorMessage: 'd3, which draws the diagram, is not loaded.' };
    const d3 = window.d3, { nodes, edges, description, webSite } = read(graph);
    const focal = nodes.find(n => n.id === focalId) || nodes[0];
    const box = element.getBoundingClientRect(), width = box.width || 800, height = box.height || 600;
    const types = [...new Set(nodes.map(n => n.type))];
    const svg = d3.select(element).attr('viewBox', [0, 0, width, height].join(' '));
    svg.append('defs').append('marker').attr('id', svgId + '-arrow').attr('viewBox', '0 -5 10 10').attr('refX', 28).attr('markerWidth', 7).attr('markerHeight', 7)
        .attr('orient', 'auto').append('path').attr('d', 'M0,-5L10,0L0,5').attr('fill', '#999');
    const layer = svg.append('g');
    svg.call(d3.zoom().scaleExtent([0.1, 8]).on('zoom', event => layer.attr('transform', event.transform)));

    const link = layer.append('g').attr('class', 'links').selectAll('line').data(edges).join('line')
        .attr('stroke', '#999').attr('stroke-width', 1.5).attr('marker-end', 'url(#' + svgId + '-arrow)');
    const linkLabel = layer.append('g').attr('class', 'link-labels').selectAll('text').data(edges).join('text')
        .attr('font-size', 10).attr('fill', '#555').attr('text-anchor', 'middle').attr('display', 'none').text(e => e.label);
    const node = layer.append('g').attr('class', 'nodes').selectAll('g').data(nodes).join('g');
    node.append('circle').attr('r', n => n === focal ? 22 : 18).attr('fill', n => typeColors[types.indexOf(n.type) % typeColors.length])
        .attr('stroke', n => n === focal ? '#212529' : '#fff').attr('stroke-width', n => n === focal ? 3 : 1.5);
    node.each(function (n) { glyph(d3.select(this), n); });
    node.append('text').attr('y', 34).attr('text-anchor', 'middle').attr('font-size', 12).attr('fill', '#212529').text(n => n.label);
    node.append('title').text(n => (n.type ? n.type + ': ' : '') + n.label + (n.description ? '\n' + n.description : ''));

    const simulation = d3.forceSimulation(nodes)
        .force('link', d3.forceLink(edges).id(n => n.id).distance(120))
        .force('charge', d3.forceManyBody().strength(-400))
        .force('center', d3.forceCenter(width / 2, height / 2))
        .force('collide', d3.forceCollide(40))
        .on('tick', () => {
            link.attr('x1', e => e.source.x).attr('y1', e => e.source.y).attr('x2', e => e.target.x).attr('y2', e => e.target.y);
            linkLabel.attr('x', e => (e.source.x + e.target.x) / 2).attr('y', e => (e.source.y + e.target.y) / 2 - 4);
            node.attr('transform', n => 'translate(' + n.x + ',' + n.y + ')');
        });
    // Dragging pins the item where it is dropped; a double-click lets it go again.
    node.call(d3.drag()
        .on('start', (event, n) => { if (!event.active) simulation.alphaTarget(0.3).restart(); n.fx = n.x; n.fy = n.y; })
        .on('drag', (event, n) => { n.fx = event.x; n.fy = event.y; })
        .on('end', function (event) { if (!event.active) simulation.alphaTarget(0); d3.select(this).classed('fixed', true); }))
        .on('dblclick', function (event, n) { n.fx = n.fy = null; d3.select(this).classed('fixed', false); simulation.alpha(0.3).restart(); });

    graphs[svgId] = { simulation, node, link, linkLabel };
    toggleDeletedNodes(svgId, false);
    return {
        name: focal ? focal.label : null, description: description || null, webSite: webSite || null, parentSetName: null, parentSetId: null,
        focusedEntityType: focal ? focal.type : null, focusedIconSource: focal && focal.iconSource != null ? +focal.iconSource : null,
        focusedIconReference: focal ? focal.iconReference || null : null,
        nodeCount: nodes.length, isLimitReached: relationLimit > 0 && nodes.length >= relationLimit
    };
}

// An item's own icon: a custom icon (IconSource 3) as its image, a Font Awesome one (1) or else its type's glyph.
function glyph(group, n) {
    if (+n.iconSource === 3 && n.iconReference) {
        group.append('image').attr('href', baseUrl() + 'api/icons/resolve?source=custom&reference=' + encodeURIComponent(n.iconReference))
            .attr('x', -11).attr('y', -11).attr('width', 22).attr('height', 22);
        return;
    }
    const name = (+n.iconSource === 1 && n.iconReference ? n.iconReference : (window.MapHelper && window.MapTypeEnum && MapHelper.icons[MapTypeEnum[n.type]]) || '')
        .split(' ').filter(c => /^fa-/.test(c) && c !== 'fa-fw').map(c => c.slice(3))[0];
    const definition = name && window.FontAwesome && FontAwesome.findIconDefinition({ prefix: 'fas', iconName: name });
    if (!definition) {
        group.append('text').attr('text-anchor', 'middle').attr('dy', '0.35em').attr('font-size', 14).attr('fill', '#fff').text((n.type || '?')[0]);
        return;
    }
    const [w, h, , , path] = definition.icon, scale = 18 / Math.max(w, h);
    group.append('path').attr('d', [].concat(path).join(' ')).attr('fill', '#fff')
        .attr('transform', 'translate(' + (-w * scale / 2) + ',' + (-h * scale / 2) + ') scale(' + scale + ')');
}

export function toggleEdgeLabels(svgId, show) {
    const graph = graphs[svgId];
    if (graph) graph.linkLabel.attr('display', show ? null : 'none');
}

// Deleted items, and the relations that reach them, are hidden until shown.
export function toggleDeletedNodes(svgId, show) {
    const graph = graphs[svgId];
    if (!graph) return;
    const hidden = n => n.isDeleted && !show;
    graph.node.attr('display', n => hidden(n) ? 'none' : null);
    graph.link.attr('display', e => hidden(e.source) || hidden(e.target) ? 'none' : null);
    graph.linkLabel.attr('visibility', e => hidden(e.source) || hidden(e.target) ? 'hidden' : null);
}

// Print shows the modal alone (the component's mapify-printing rules).
export function printMapifyContent(svgId) {
    document.body.classList.add('mapify-printing');
    try { window.print(); } finally { document.body.classList.remove('mapify-printing'); }
}

// The drawing as SVG, or painted on a canvas (white under a JPG) as PNG or JPG; false when it cannot be made.
export async function downloadMapifyImage(svgId, format, baseName) {
    const element = document.getElementById(svgId);
    if (!element || !['svg', 'png', 'jpg'].includes(format)) return false;
    const clone = element.cloneNode(true), box = element.getBoundingClientRect();
    clone.setAttribute('xmlns', 'http://www.w3.org/2000/svg');
    clone.setAttribute('width', box.width || 800);
    clone.setAttribute('height', box.height || 600);
    const source = new XMLSerializer().serializeToString(clone);
    const save = url => { const a = document.createElement('a'); a.href = url; a.download = baseName + '.' + format; document.body.appendChild(a); a.click(); a.remove(); };
    if (format === 'svg') {
        save(URL.createObjectURL(new Blob([source], { type: 'image/svg+xml' })));
        return true;
    }
    const image = new Image();
    const loaded = new Promise((resolve, reject) => { image.onload = resolve; image.onerror = reject; });
    image.src = 'data:image/svg+xml;charset=utf-8,' + encodeURIComponent(source);
    try { await loaded; } catch (e) { return false; }
    const canvas = document.createElement('canvas'), context = canvas.getContext('2d');
    canvas.width = box.width || image.width;
    canvas.height = box.height || image.height;
    if (format === 'jpg') { context.fillStyle = '#fff'; context.fillRect(0, 0, canvas.width, canvas.height); }
    context.drawImage(image, 0, 0, canvas.width, canvas.height);
    save(canvas.toDataURL(format === 'jpg' ? 'image/jpeg' : 'image/png'));
    return true;
}

export function destroyMapifyGraph(svgId) {
    const graph = graphs[svgId];
    if (graph) graph.simulation.stop();
    delete graphs[svgId];
    const element = document.getElementById(svgId);
    if (element) while (element.firstChild) element.removeChild(element.firstChild);
}
