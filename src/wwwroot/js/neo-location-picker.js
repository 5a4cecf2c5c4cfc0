// NeoLocationPicker browser side: one map per picker with a single marker, drawn with Leaflet
// (provider OpenStreetMap, loaded from LeafletScriptUrl/LeafletCssUrl) or the Google Maps JavaScript
// API (provider GoogleMaps), plus geocoding: Photon-format GeoJSON from SearchEndpoint and
// ReverseGeocodeEndpoint for OpenStreetMap, Places and Geocoder for Google.

const maps = new Map();
const loads = new Map();
let nextId = 0;

// Blazor shows an Error's stack after its message; these messages are meant for the user as they are.
const failure = message => Object.assign(new Error(message), { stack: '' });

function load(url, create) {
    if (!loads.has(url)) {
        loads.set(url, new Promise((resolve, reject) => {
            const element = create();
            element.onload = resolve;
            element.onerror = () => { loads.delete(url); reject(failure(`No se pudo cargar ${url}`)); };
            document.head.appendChild(element);
        }));
    }
    return loads.get(url);
}

const loadScript = url => load(url, () => Object.assign(document.createElement('script'), { src: url, async: true }));
const loadCss = url => load(url, () => Object.assign(document.createElement('link'), { rel: 'stylesheet', href: url }));

async function loadLeaflet(options) {
    await Promise.all([loadCss(options.leafletCssUrl), window.L ? null : loadScript(options.leafletScriptUrl)]);
    return window.L;
}

let googleLoad = null;
function loadGoogle(apiKey) {
    if (window.google?.maps?.places) return Promise.resolve(window.google.maps);
    googleLoad ??= new Promise((resolve, reject) => {
        window.__neoLocationPickerGoogleReady = () => resolve(window.google.maps);
        const script = document.createElement('script');
        script.src = `https://maps.googleapis.com/maps/api/js?key=${encodeURIComponent(apiKey ?? '')}&libraries=places&callback=__neoLocationPickerGoogleReady`;
        script.async = true;
        script.onerror = () => { googleLoad = null; reject(failure('No se pudo cargar Google Maps.')); };
        document.head.appendChild(script);
    });
    return googleLoad;
}

async function createLeaflet(mapEl, options, notify) {
    const L = await loadLeaflet(options);
    const map = L.map(mapEl, {
        zoomControl: options.interactive, dragging: options.interactive, scrollWheelZoom: options.interactive,
        doubleClickZoom: options.interactive, boxZoom: options.interactive, keyboard: options.interactive, touchZoom: options.interactive
    }).setView([options.latitude, options.longitude], options.zoom);
    L.tileLayer(options.tileUrlTemplate, { attribution: options.attribution, maxZoom: 19 }).addTo(map);

    let marker = null;
    const place = (lat, lon) => {
        if (marker) return marker.setLatLng([lat, lon]);
        marker = L.marker([lat, lon], { draggable: options.draggable, keyboard: options.interactive }).addTo(map);
        marker.on('dragend', () => { const p = marker.getLatLng().wrap(); notify(p.lat, p.lng); });
    };
    if (options.marker) place(options.latitude, options.longitude);
    if (options.interactive) map.on('click', e => { const p = e.latlng.wrap(); notify(p.lat, p.lng); });

    return {
        setLocation(lat, lon, zoom) { place(lat, lon); map.setView([lat, lon], zoom); },
        clearLocation(lat, lon, zoom) { marker?.remove(); marker = null; map.setView([lat, lon], zoom); },
        dispose() { map.remove(); }
    };
}

async function createGoogle(mapEl, options, notify) {
    const g = await loadGoogle(options.apiKey);
    const map = new g.Map(mapEl, {
        center: { lat: options.latitude, lng: options.longitude }, zoom: options.zoom, mapId: options.googleMapId || undefined,
        disableDefaultUI: !options.interactive, gestureHandling: options.interactive ? 'auto' : 'none',
        keyboardShortcuts: options.interactive, clickableIcons: false
    });

    let marker = null;
    const place = (lat, lon) => {
        if (marker) return marker.setPosition({ lat, lng: lon });
        marker = new g.Marker({ map, position: { lat, lng: lon }, draggable: options.draggable });
        marker.addListener('dragend', e => notify(e.latLng.lat(), e.latLng.lng()));
    };
    if (options.marker) place(options.latitude, options.longitude);
    if (options.interactive) map.addListener('click', e => notify(e.latLng.lat(), e.latLng.lng()));

    return {
        google: g,
        map,
        setLocation(lat, lon, zoom) { place(lat, lon); map.setCenter({ lat, lng: lon }); map.setZoom(zoom); },
        clearLocation(lat, lon, zoom) { marker?.setMap(null); marker = null; map.setCenter({ lat, lng: lon }); map.setZoom(zoom); },
        dispose() { g.event.clearInstanceListeners(map); marker?.setMap(null); mapEl.replaceChildren(); }
    };
}

const join = (parts, separator) => parts.filter(x => x !== undefined && x !== null && `${x}`.trim() !== '').join(separator);

// Photon answers GeoJSON features whose properties name the address parts (OSM keys).
function fromPhoton(feature) {
    const p = feature.properties ?? {};
    const [longitude, latitude] = feature.geometry?.coordinates ?? [];
    const street = p.street ?? (p.type === 'street' ? p.name : undefined);
    const suggestion = {
        latitude, longitude,
        placeId: p.osm_id != null ? `${p.osm_type ?? ''}${p.osm_id}` : null,
        placeName: p.name !== street ? p.name : null,
        street, houseNumber: p.housenumber,
        district: p.district ?? p.locality,
        city: p.city ?? p.county,
        region: p.state,
        postalCode: p.postcode,
        country: p.country,
        countryCode: p.countrycode?.toUpperCase()
    };
    suggestion.label = join([suggestion.placeName, join([street, p.housenumber], ' '), suggestion.district,
        suggestion.city, suggestion.region, suggestion.country], ', ');
    return suggestion;
}

// Google address components by type; Perú's districts come as sublocality or admin level 3.
function fromGoogle(place, placeId) {
    const part = (type, short) => place.address_components?.find(c => c.types.includes(type))?.[short ? 'short_name' : 'long_name'];
    const location = place.geometry?.location;
    return {
        label: place.formatted_address ?? place.name ?? '',
        latitude: location?.lat(), longitude: location?.lng(),
        placeId: place.place_id ?? placeId,
        placeName: place.name,
        street: part('route'), houseNumber: part('street_number'),
        district: part('sublocality') ?? part('administrative_area_level_3'),
        city: part('locality') ?? part('administrative_area_level_2'),
        region: part('administrative_area_level_1'),
        postalCode: part('postal_code'),
        country: part('country'), countryCode: part('country', true)
    };
}

async function photon(endpoint, params) {
    const url = new URL(endpoint, document.baseURI);
    for (const [key, value] of Object.entries(params)) if (value !== undefined && value !== null && value !== '') url.searchParams.set(key, value);
    let response;
    try {
        response = await fetch(url);
    } catch {
        throw failure('No se pudo conectar con el servicio de direcciones.');
    }
    if (!response.ok) throw failure(`El servicio de direcciones respondió ${response.status}.`);
    return ((await response.json()).features ?? []).map(fromPhoton);
}

function googleCall(run) {
    return new Promise((resolve, reject) => run((result, status) =>
        status === 'OK' || status === 'ZERO_RESULTS' ? resolve(result) : reject(failure(`Google Maps respondió ${status}.`))));
}

export const NeoLocationPicker = {
    async init(mapEl, options, dotNetRef) {
        const notify = (lat, lon) => dotNetRef.invokeMethodAsync('OnMapLocationSelected', lat, lon);
        const map = options.provider === 'GoogleMaps'
            ? await createGoogle(mapEl, options, notify)
            : await createLeaflet(mapEl, options, notify);
        const mapId = `neo-location-map-${++nextId}`;
        maps.set(mapId, { ...map, dotNetRef });
        return mapId;
    },

    async reconfigure(mapId, mapEl, options, dotNetRef) {
        this.dispose(mapId);
        return this.init(mapEl, options, dotNetRef);
    },

    setLocation(mapId, lat, lon, zoom) {
        maps.get(mapId)?.setLocation(lat, lon, zoom);
    },

    clearLocation(mapId, lat, lon, zoom) {
        maps.get(mapId)?.clearLocation(lat, lon, zoom);
    },

    async search(mapId, provider, endpoint, query, lang) {
        if (provider !== 'GoogleMaps') return photon(endpoint, { q: query, lang, limit: 8 });
        const { google } = maps.get(mapId) ?? {};
        if (!google) return [];
        const predictions = await googleCall(done =>
            new google.places.AutocompleteService().getPlacePredictions({ input: query, language: lang }, done));
        return (predictions ?? []).map(p => ({
            label: p.description, placeId: p.place_id, placeName: p.structured_formatting?.main_text
        }));
    },

    async reverse(mapId, provider, endpoint, lang, lat, lon) {
        if (provider !== 'GoogleMaps') return (await photon(endpoint, { lat, lon, lang, limit: 1 }))[0] ?? null;
        const { google } = maps.get(mapId) ?? {};
        if (!google) return null;
        const results = await googleCall(done => new google.Geocoder().geocode({ location: { lat, lng: lon }, language: lang }, done));
        return results?.length ? fromGoogle(results[0]) : null;
    },

    async selectGoogleSuggestion(mapId, placeId) {
        const { google, map } = maps.get(mapId) ?? {};
        if (!google) return null;
        const place = await googleCall(done => new google.places.PlacesService(map).getDetails(
            { placeId, fields: ['address_components', 'formatted_address', 'geometry', 'name', 'place_id'] }, done));
        return place ? fromGoogle(place, placeId) : null;
    },

    locateCurrent(mapId) {
        const state = maps.get(mapId);
        if (!state) return;
        if (!navigator.geolocation) {
            state.dotNetRef.invokeMethodAsync('OnMapError', 'El navegador no permite obtener la ubicación.');
            return;
        }
        navigator.geolocation.getCurrentPosition(
            position => state.dotNetRef.invokeMethodAsync('OnCurrentLocation', position.coords.latitude, position.coords.longitude),
            error => state.dotNetRef.invokeMethodAsync('OnMapError', `No se pudo obtener la ubicación: ${error.message}`),
            { enableHighAccuracy: true, timeout: 10000 });
    },

    dispose(mapId) {
        maps.get(mapId)?.dispose();
        maps.delete(mapId);
    }
};
