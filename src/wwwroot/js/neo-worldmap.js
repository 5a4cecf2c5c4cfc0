// NeoWorldMap browser side: the world's countries, or one country's regions, drawn as SVG paths
// (Mercator) from the library's shape data in lib/neo-maps (GeoJSON keyed by ISO 3166 codes, built
// from npm packages), with fills or a colour scale, markers, connection lines, a heat layer, labels
// and a halo. Colours are set as inline styles, so the var(--neo-…) values the component passes work.
// Pan and zoom move the viewBox. The component's calls carry no map id: one map per page.

const DATA = new URL('../lib/neo-maps/', import.meta.url);
const NS = 'http://www.w3.org/2000/svg';
const WIDTH = 1000;
const WORLD = { minX: 0, maxX: WIDTH, minY: y(84), maxY: y(-58) };

const settings = {
    defaultFill: '#ddd', hoverFill: '#bbb', selectedFill: '#0f6cbd', selectedBorder: '#0c3b5e',
    borderBrush: '#fff', borderThickness: 0.75, showBorders: true,
    fills: {}, values: {}, colorScale: null, useColorScale: false, tooltips: true, selected: null,
    markers: [], showMarkers: true, markerFill: '#f7630c', markerStroke: '#fff', markerSize: 8, markerTooltips: true,
    showLabels: false, labelFontSize: 10, labelMinZoom: 1.5, labelColor: '#555', maxLabels: 200,
    showHalo: false, haloThickness: 5, haloBrush: '#0f6cbd',
    showConnections: false, connStroke: '#888', connThickness: 1, connections: [],
    showHeatmap: false, heatRadius: 28, heatOpacity: 0.35, heatCellSize: 24, heatMaxPoints: 2000, heatIntensity: 1, heatPoints: [],
    zoomStep: 1.5, mode: 'World'
};

let map = null;

function x(lon) { return (lon + 180) / 360 * WIDTH; }
function y(lat) {
    const phi = Math.max(-85, Math.min(85, lat)) * Math.PI / 180;
    return WIDTH / 2 - WIDTH / (2 * Math.PI) * Math.log(Math.tan(Math.PI / 4 + phi / 2));
}

const el = (name, attrs = {}, parent) => {
    const node = document.createElementNS(NS, name);
    for (const [key, value] of Object.entries(attrs)) node.setAttribute(key, value);
    parent?.appendChild(node);
    return node;
};
const upper = code => code == null ? null : `${code}`.toUpperCase();
const upperKeys = dict => Object.fromEntries(Object.entries(dict ?? {}).map(([k, v]) => [upper(k), v]));
const call = (method, ...args) => { map?.dotNet.invokeMethodAsync(method, ...args).catch(() => { }); };

// One region: projected path, bounds and a label point (centroid of its largest ring).
function toRegion(feature) {
    const polygons = feature.geometry.type === 'Polygon' ? [feature.geometry.coordinates] : feature.geometry.coordinates;
    const b = { minX: Infinity, minY: Infinity, maxX: -Infinity, maxY: -Infinity };
    let d = '', best = { area: 0, cx: 0, cy: 0 };
    for (const polygon of polygons) {
        for (const [i, ring] of polygon.entries()) {
            const points = ring.map(([lon, lat]) => [x(lon), y(lat)]);
            d += 'M' + points.map(p => `${p[0].toFixed(2)},${p[1].toFixed(2)}`).join('L') + 'Z';
            for (const [px, py] of points) {
                b.minX = Math.min(b.minX, px); b.maxX = Math.max(b.maxX, px);
                b.minY = Math.min(b.minY, py); b.maxY = Math.max(b.maxY, py);
            }
            if (i > 0) continue;
            let area = 0, cx = 0, cy = 0;
            for (let k = 0; k < points.length - 1; k++) {
                const [x0, y0] = points[k], [x1, y1] = points[k + 1], cross = x0 * y1 - x1 * y0;
                area += cross; cx += (x0 + x1) * cross; cy += (y0 + y1) * cross;
            }
            if (Math.abs(area) > best.area) best = { area: Math.abs(area), cx: cx / (3 * area), cy: cy / (3 * area) };
        }
    }
    return { code: upper(feature.id), name: feature.properties?.name ?? `${feature.id}`, d, bounds: b, label: [best.cx, best.cy], area: best.area };
}

async function fetchRegions(file) {
    const response = await fetch(new URL(file, DATA));
    if (!response.ok) throw new Error(`${response.status}`);
    return (await response.json()).features.map(toRegion);
}

// Value -> colour between the scale's stops (data units, clamped to MinValue..MaxValue); stops that all
// share one value are spread evenly over MinValue..MaxValue. color-mix keeps CSS variables usable.
function scaleColor(value) {
    const scale = settings.colorScale;
    let stops = (scale?.stops ?? []).filter(stop => stop?.color);
    if (!stops.length) return null;
    const min = scale.minValue, max = scale.maxValue, ranged = max > min;
    if (ranged && stops.length > 1 && stops.every(stop => stop.value === stops[0].value))
        stops = stops.map((stop, i) => ({ value: min + (max - min) * i / (stops.length - 1), color: stop.color }));
    stops = [...stops].sort((a, b) => a.value - b.value);
    const v = ranged ? Math.min(max, Math.max(min, value)) : value;
    if (v <= stops[0].value) return stops[0].color;
    for (let i = 1; i < stops.length; i++) {
        if (v > stops[i].value) continue;
        const a = stops[i - 1], b = stops[i], t = (v - a.value) / (b.value - a.value || 1);
        return `color-mix(in srgb, ${b.color} ${(t * 100).toFixed(1)}%, ${a.color})`;
    }
    return stops[stops.length - 1].color;
}

function regionFill(code) {
    if (code === settings.selected) return settings.selectedFill;
    if (code === map.hovered) return settings.hoverFill;
    if (settings.useColorScale && typeof settings.values[code] === 'number') {
        const color = scaleColor(settings.values[code]);
        if (color) return color;
    }
    return settings.fills[code] ?? settings.defaultFill;
}

const regions = () => (settings.mode === 'CountryRegions' && map.country ? map.country.regions : map.world) ?? [];
const homeBounds = () => settings.mode === 'CountryRegions' && map.country ? map.country.bounds : WORLD;

function unionBounds(list) {
    return list.reduce((b, r) => ({
        minX: Math.min(b.minX, r.bounds.minX), minY: Math.min(b.minY, r.bounds.minY),
        maxX: Math.max(b.maxX, r.bounds.maxX), maxY: Math.max(b.maxY, r.bounds.maxY)
    }), { minX: Infinity, minY: Infinity, maxX: -Infinity, maxY: -Infinity });
}

// ---- view: zoom 1 shows the mode's home bounds; the viewBox follows the container's aspect ----

function baseSize() {
    const home = homeBounds(), width = map.svg.clientWidth || 1, height = map.svg.clientHeight || 1, aspect = width / height;
    const bw = (home.maxX - home.minX) * 1.04, bh = (home.maxY - home.minY) * 1.04;
    return bw / bh > aspect ? [bw, bw / aspect] : [bh * aspect, bh];
}

function applyView() {
    const [bw, bh] = baseSize(), w = bw / map.zoom, h = bh / map.zoom;
    map.svg.setAttribute('viewBox', `${map.cx - w / 2} ${map.cy - h / 2} ${w} ${h}`);
    drawOverlays();
}

function setZoom(zoom, cx = map.cx, cy = map.cy) {
    const next = Math.min(map.options.maxZoom, Math.max(map.options.minZoom, zoom));
    const changed = next !== map.zoom;
    // Zooming about a point keeps that point under the pointer.
    map.cx = cx + (map.cx - cx) * map.zoom / next;
    map.cy = cy + (map.cy - cy) * map.zoom / next;
    map.zoom = next;
    applyView();
    if (changed) {
        clearTimeout(map.zoomTimer);
        map.zoomTimer = setTimeout(() => call('OnZoomChanged', map.zoom), 120);
    }
}

function fit(bounds) {
    if (!bounds || !isFinite(bounds.minX)) return;
    const [bw, bh] = baseSize();
    const zoom = Math.min(bw / ((bounds.maxX - bounds.minX) * 1.1 || 1), bh / ((bounds.maxY - bounds.minY) * 1.1 || 1));
    map.cx = (bounds.minX + bounds.maxX) / 2;
    map.cy = (bounds.minY + bounds.maxY) / 2;
    setZoom(zoom);
}

const unitsPerPixel = () => (map.svg.viewBox.baseVal?.width || WIDTH) / (map.svg.clientWidth || 1);

function svgPoint(event) {
    const r = map.svg.getBoundingClientRect(), vb = map.svg.viewBox.baseVal;
    return [vb.x + (event.clientX - r.left) / r.width * vb.width, vb.y + (event.clientY - r.top) / r.height * vb.height];
}

// ---- drawing ----

function drawRegions() {
    map.regionLayer.replaceChildren();
    map.paths = new Map();
    for (const region of regions()) {
        const path = el('path', { d: region.d, 'data-code': region.code, 'fill-rule': 'evenodd', 'vector-effect': 'non-scaling-stroke' }, map.regionLayer);
        path.style.cursor = 'pointer';
        map.paths.set(region.code, { path, region });
    }
    styleRegions();
}

function styleRegions() {
    if (!map) return;
    for (const [code, { path }] of map.paths) {
        path.style.fill = regionFill(code);
        const selected = code === settings.selected;
        path.style.stroke = selected ? settings.selectedBorder : settings.showBorders ? settings.borderBrush : 'none';
        path.style.strokeWidth = `${selected ? Math.max(settings.borderThickness, 1.5) : settings.borderThickness}`;
    }
    const selected = map.paths.get(settings.selected);
    if (selected) map.regionLayer.appendChild(selected.path);
    drawHalo();
}

// Hover and selection redraw only the halo; markers keep their elements under the pointer.
function drawHalo() {
    const halo = map.overlays[0], active = map.paths.get(settings.selected ?? map.hovered);
    halo.replaceChildren();
    if (settings.showHalo && active) {
        const ring = el('path', { d: active.region.d, fill: 'none', 'vector-effect': 'non-scaling-stroke' }, halo);
        Object.assign(ring.style, { stroke: settings.haloBrush, strokeWidth: `${settings.haloThickness}`, strokeOpacity: '0.45' });
    }
}

function drawOverlays() {
    if (!map) return;
    const k = unitsPerPixel();
    const [, heat, connections, markers, labels] = map.overlays;
    for (const layer of map.overlays.slice(1)) layer.replaceChildren();
    drawHalo();

    if (settings.showHeatmap && settings.heatPoints.length) {
        // Points are summed per screen cell; each cell is one soft spot, its opacity from its weight.
        const cells = new Map(), cell = Math.max(1, settings.heatCellSize) * k;
        for (const p of settings.heatPoints.slice(0, settings.heatMaxPoints)) {
            const px = x(p.longitude), py = y(p.latitude), key = `${Math.floor(px / cell)}:${Math.floor(py / cell)}`;
            const c = cells.get(key) ?? { x: 0, y: 0, w: 0 };
            const w = p.weight ?? 1;
            c.x += px * w; c.y += py * w; c.w += w;
            cells.set(key, c);
        }
        const top = Math.max(...[...cells.values()].map(c => c.w)) || 1;
        for (const c of cells.values()) {
            if (c.w <= 0) continue;
            const spot = el('circle', { cx: c.x / c.w, cy: c.y / c.w, r: settings.heatRadius * k, fill: `url(#${map.gradientId})` }, heat);
            spot.style.opacity = `${Math.min(1, settings.heatOpacity * settings.heatIntensity * (0.35 + 0.65 * c.w / top))}`;
        }
    }

    if (settings.showConnections) {
        for (const line of settings.connections) {
            const x0 = x(line.fromLongitude), y0 = y(line.fromLatitude), x1 = x(line.toLongitude), y1 = y(line.toLatitude);
            const mx = (x0 + x1) / 2 - (y1 - y0) * 0.2, my = (y0 + y1) / 2 + (x1 - x0) * 0.2;
            const path = el('path', { d: `M${x0},${y0}Q${mx},${my} ${x1},${y1}`, fill: 'none', 'vector-effect': 'non-scaling-stroke' }, connections);
            Object.assign(path.style, { stroke: line.stroke || settings.connStroke, strokeWidth: `${line.strokeThickness ?? settings.connThickness}` });
        }
    }

    if (settings.showMarkers) {
        for (const marker of settings.markers) {
            const dot = el('circle', {
                cx: x(marker.longitude), cy: y(marker.latitude), r: (marker.size ?? settings.markerSize) / 2 * k,
                'data-marker': marker.id, 'vector-effect': 'non-scaling-stroke'
            }, markers);
            Object.assign(dot.style, { fill: marker.fill || settings.markerFill, stroke: marker.stroke || settings.markerStroke, strokeWidth: '1.5', cursor: 'pointer' });
        }
    }

    if (settings.showLabels && map.zoom >= settings.labelMinZoom) {
        const list = [...map.paths.values()].map(p => p.region).sort((a, b) => b.area - a.area).slice(0, settings.maxLabels);
        for (const region of list) {
            const text = el('text', { x: region.label[0], y: region.label[1], 'text-anchor': 'middle', 'dominant-baseline': 'middle' }, labels);
            Object.assign(text.style, { fill: settings.labelColor, fontSize: `${settings.labelFontSize * k}px`, pointerEvents: 'none' });
            text.textContent = region.name;
        }
    }
}

// ---- tooltip and pointer ----

function showTooltip(event, text) {
    const tip = map.tooltip;
    if (!text) { tip.hidden = true; return; }
    const r = map.container.getBoundingClientRect();
    tip.textContent = text;
    tip.hidden = false;
    tip.style.left = `${event.clientX - r.left + 12}px`;
    tip.style.top = `${event.clientY - r.top + 12}px`;
}

function regionTooltip(region) {
    const value = settings.values[region.code];
    return typeof value === 'number' ? `${region.name}: ${value.toLocaleString()}` : region.name;
}

function onPointerMove(event) {
    if (map.drag) {
        const dx = event.clientX - map.drag.x, dy = event.clientY - map.drag.y;
        if (!map.drag.moved && Math.hypot(dx, dy) < 4) return;
        if (!map.drag.moved) { map.drag.moved = true; map.svg.setPointerCapture(event.pointerId); }
        const k = unitsPerPixel();
        map.cx = map.drag.cx - dx * k;
        map.cy = map.drag.cy - dy * k;
        map.tooltip.hidden = true;
        applyView();
        return;
    }
    const markerId = event.target.getAttribute?.('data-marker');
    if (markerId != null) {
        const marker = settings.markers.find(m => `${m.id}` === markerId);
        showTooltip(event, settings.markerTooltips && marker ? [marker.title, marker.subtitle].filter(Boolean).join(' · ') : null);
        return;
    }
    const code = event.target.getAttribute?.('data-code');
    const hit = code ? map.paths.get(code) : null;
    showTooltip(event, settings.tooltips && hit ? regionTooltip(hit.region) : null);
    if ((code ?? null) === map.hovered) return;
    map.hovered = code ?? null;
    styleRegions();
    if (hit) call('OnRegionHovered', hit.region.code, hit.region.name);
}

function onClick(event) {
    if (map.suppressClick) { map.suppressClick = false; return; }
    const markerId = event.target.getAttribute?.('data-marker');
    if (markerId != null) { call('OnMarkerClicked', markerId); return; }
    const hit = map.paths.get(event.target.getAttribute?.('data-code'));
    if (!hit) return;
    settings.selected = hit.region.code;
    styleRegions();
    if (map.options.enableFitToRegionOnClick) fit(hit.region.bounds);
    call('OnRegionClicked', hit.region.code, hit.region.name);
}

function listen(target, type, handler, options) {
    target.addEventListener(type, handler, options);
    map.cleanup.push(() => target.removeEventListener(type, handler, options));
}

function showMode() {
    const key = `${settings.mode}|${map.country?.code ?? ''}|${map.world ? 1 : 0}`;
    if (key === map.shown) return;
    map.shown = key;
    drawRegions();
    map.zoom = 1;
    fit(homeBounds());
}

// ---- the module's API, as NeoWorldMap.razor.cs calls it ----

const setter = (key, restyle = styleRegions) => value => { settings[key] = value; if (map) restyle(); };
const overlay = key => setter(key, drawOverlays);

export const NeoWorldMap = {
    init(container, options, dotNetRef) {
        NeoWorldMap.dispose();
        const svg = el('svg', { role: 'img', 'aria-label': 'Mapa' });
        Object.assign(svg.style, { position: 'absolute', inset: '0', width: '100%', height: '100%', display: 'block', background: options.mapBackground || 'transparent', touchAction: 'none', userSelect: 'none' });
        const gradientId = `neo-worldmap-heat-${Math.random().toString(36).slice(2)}`;
        const gradient = el('radialGradient', { id: gradientId }, el('defs', {}, svg));
        el('stop', { offset: '0', style: 'stop-color:var(--neo-danger, #d13438);stop-opacity:1' }, gradient);
        el('stop', { offset: '1', style: 'stop-color:var(--neo-danger, #d13438);stop-opacity:0' }, gradient);
        const regionLayer = el('g', {}, svg);
        const overlays = [0, 1, 2, 3, 4].map(() => el('g', {}, svg));
        overlays[0].style.pointerEvents = overlays[1].style.pointerEvents = overlays[2].style.pointerEvents = 'none';
        const tooltip = document.createElement('div');
        tooltip.className = 'neo-worldmap-tooltip';
        tooltip.hidden = true;
        Object.assign(tooltip.style, { position: 'absolute', pointerEvents: 'none', zIndex: '1', padding: '2px 6px', borderRadius: '4px', background: 'rgba(0,0,0,.75)', color: '#fff', font: '12px sans-serif', whiteSpace: 'nowrap' });
        container.replaceChildren(svg, tooltip);

        map = { container, svg, regionLayer, overlays, tooltip, gradientId, options, dotNet: dotNetRef, paths: new Map(), cleanup: [], zoom: 1, cx: WIDTH / 2, cy: WIDTH / 2, world: null, country: null, countries: new Map(), hovered: null };

        listen(svg, 'pointermove', onPointerMove);
        listen(svg, 'pointerleave', () => {
            map.tooltip.hidden = true;
            if (map.hovered) { map.hovered = null; styleRegions(); }
        });
        listen(svg, 'click', onClick);
        if (options.enableDragPan) {
            listen(svg, 'pointerdown', e => { if (e.button === 0) map.drag = { x: e.clientX, y: e.clientY, cx: map.cx, cy: map.cy, moved: false }; });
            listen(svg, 'pointerup', () => { map.suppressClick = !!map.drag?.moved; map.drag = null; });
        }
        if (options.enableMouseWheelZoom) {
            listen(svg, 'wheel', e => { e.preventDefault(); setZoom(map.zoom * (e.deltaY < 0 ? 1.2 : 1 / 1.2), ...svgPoint(e)); }, { passive: false });
        }
        if (options.enableDoubleClickZoom) {
            listen(svg, 'dblclick', e => { e.preventDefault(); setZoom(map.zoom * settings.zoomStep, ...svgPoint(e)); });
        }
        const resize = new ResizeObserver(() => applyView());
        resize.observe(svg);
        map.cleanup.push(() => resize.disconnect());
        applyView();
    },

    async loadWorldData() {
        if (!map) return;
        const current = map;
        call('OnLoadStateChanged', 'Loading');
        try {
            const world = await fetchRegions('world.json');
            if (map !== current) return;
            map.world = world;
            call('OnLoadStateChanged', map.world.length ? 'Loaded' : 'Empty');
            showMode();
        } catch (error) {
            call('OnLoadError', `no se encontraron los datos del mundo (${error.message})`);
        }
    },

    async loadCountryData(code) {
        if (!map || !code) return;
        code = upper(code);
        call('OnLoadStateChanged', 'Loading');
        try {
            if (!map.countries.has(code)) {
                const current = map, list = await fetchRegions(`${code}.json`);
                if (map !== current) return;
                map.countries.set(code, { code, regions: list, bounds: unionBounds(list) });
            }
            map.country = map.countries.get(code);
            call('OnLoadStateChanged', map.country.regions.length ? 'Loaded' : 'Empty');
            showMode();
        } catch (error) {
            call('OnLoadError', `no hay datos de regiones para ${code} (${error.message})`);
        }
    },

    setDefaultFill: setter('defaultFill'),
    setHoverFill: setter('hoverFill'),
    setSelectedFill: setter('selectedFill'),
    setSelectedBorderBrush: setter('selectedBorder'),
    setBorderBrush: setter('borderBrush'),
    setBorderThickness: setter('borderThickness'),
    setShowBorders: setter('showBorders'),
    setRegionFills: value => setter('fills')(upperKeys(value)),
    setRegionValues: value => setter('values')(upperKeys(value)),
    setColorScale: setter('colorScale'),
    setUseColorScale: setter('useColorScale'),
    setShowRegionTooltips: setter('tooltips', () => { }),
    setSelectedCountry: value => setter('selected')(upper(value)),
    setMarkers: value => overlay('markers')([...(value ?? [])]),
    setShowMarkers: overlay('showMarkers'),
    setMarkerFill: overlay('markerFill'),
    setMarkerStroke: overlay('markerStroke'),
    setMarkerSize: overlay('markerSize'),
    setEnableMarkerTooltips: setter('markerTooltips', () => { }),
    setShowLabels: overlay('showLabels'),
    setLabelFontSize: overlay('labelFontSize'),
    setLabelMinZoom: overlay('labelMinZoom'),
    setLabelColor: overlay('labelColor'),
    setMaxLabelRegions: overlay('maxLabels'),
    setShowHalo: setter('showHalo', () => drawHalo()),
    setHaloThickness: setter('haloThickness', () => drawHalo()),
    setHaloBrush: setter('haloBrush', () => drawHalo()),
    setShowConnections: overlay('showConnections'),
    setConnStroke: overlay('connStroke'),
    setConnThickness: overlay('connThickness'),
    setConnectionLines: value => overlay('connections')([...(value ?? [])]),
    setShowHeatmap: overlay('showHeatmap'),
    setHeatRadius: overlay('heatRadius'),
    setHeatOpacity: overlay('heatOpacity'),
    setHeatCellSize: overlay('heatCellSize'),
    setHeatMaxPoints: overlay('heatMaxPoints'),
    setHeatIntensity: overlay('heatIntensity'),
    setHeatPoints: value => overlay('heatPoints')([...(value ?? [])]),
    setZoomStep: setter('zoomStep', () => { }),
    setViewportMode: value => { settings.mode = value; if (map) showMode(); },

    fitToWorld() {
        if (map) fit(settings.mode === 'World' ? WORLD : homeBounds());
    },

    async fitToCountry(code) {
        if (!map || !code) return;
        code = upper(code);
        if (settings.mode === 'CountryRegions') {
            await NeoWorldMap.loadCountryData(code);
            fit(map.country?.code === code ? map.country.bounds : null);
        } else {
            fit(map.world?.find(r => r.code === code)?.bounds);
        }
    },

    fitToRegionCode(code) {
        if (map) fit(map.paths.get(upper(code))?.region.bounds);
    },

    setZoom(zoom) { if (map) setZoom(zoom); },
    zoomIn() { if (map) setZoom(map.zoom * settings.zoomStep); },
    zoomOut() { if (map) setZoom(map.zoom / settings.zoomStep); },

    dispose() {
        if (!map) return;
        clearTimeout(map.zoomTimer);
        for (const undo of map.cleanup) undo();
        map.svg.remove();
        map.tooltip.remove();
        map = null;
    }
};
