#!/usr/bin/env python3
"""Stand-in for the Photon geocoder (photon.komoot.io) that NeoLocationPicker's OpenStreetMap provider
calls, for the example and browser checks on a machine without outside network.
Answers Photon's GeoJSON for  GET /api?q=&lang=&limit=  (places whose name or address holds every word
of q, ignoring case and accents) and  GET /reverse?lat=&lon=  (the nearest place), from its own list.
Usage: python3 stubs/geocoder.py [port]   (default 5187, listens on 127.0.0.1)"""
import json, math, sys, unicodedata
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

# name, street, house number, district, city, state, postcode, lat, lon
PLACES = [
    ("Plaza Mayor de Lima", "Jirón de la Unión", "300", "Cercado de Lima", "Lima", "Lima", "15001", -12.0464, -77.0305),
    ("Parque Kennedy", "Avenida José Larco", "101", "Miraflores", "Lima", "Lima", "15074", -12.1219, -77.0297),
    ("Larcomar", "Malecón de la Reserva", "610", "Miraflores", "Lima", "Lima", "15074", -12.1319, -77.0304),
    ("Huaca Pucllana", "Calle General Borgoño", "800", "Miraflores", "Lima", "Lima", "15074", -12.1106, -77.0338),
    ("Estadio Nacional", "Avenida José Díaz", "s/n", "Cercado de Lima", "Lima", "Lima", "15046", -12.0672, -77.0337),
    ("Parque de la Reserva", "Avenida Arequipa", "1000", "Cercado de Lima", "Lima", "Lima", "15046", -12.0705, -77.0340),
    ("Puente de los Suspiros", "Jirón Batallón Ayacucho", "271", "Barranco", "Lima", "Lima", "15063", -12.1497, -77.0221),
    ("Aeropuerto Internacional Jorge Chávez", "Avenida Elmer Faucett", "s/n", "Callao", "Callao", "Callao", "07031", -12.0219, -77.1143),
    ("Plaza de Armas del Cusco", "Portal de Panes", "123", "Cusco", "Cusco", "Cusco", "08002", -13.5167, -71.9787),
    ("Plaza de Armas de Arequipa", "Portal de Flores", "136", "Arequipa", "Arequipa", "Arequipa", "04001", -16.3988, -71.5369),
    ("Plaza de Armas de Trujillo", "Jirón Pizarro", "412", "Trujillo", "Trujillo", "La Libertad", "13001", -8.1116, -79.0288),
    ("Plaza de Armas de Piura", "Jirón Lima", "500", "Piura", "Piura", "Piura", "20001", -5.1945, -80.6328),
]


def fold(text):
    return "".join(c for c in unicodedata.normalize("NFD", text.lower()) if unicodedata.category(c) != "Mn")


def feature(place):
    name, street, number, district, city, state, postcode, lat, lon = place
    return {
        "type": "Feature",
        "geometry": {"type": "Point", "coordinates": [lon, lat]},
        "properties": {
            "osm_type": "N", "osm_id": PLACES.index(place) + 1, "type": "house", "name": name,
            "street": street, "housenumber": number, "district": district, "city": city,
            "state": state, "postcode": postcode, "country": "Perú", "countrycode": "PE",
        },
    }


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        args = {k: v[0] for k, v in parse_qs(url.query).items()}
        limit = int(args.get("limit", "10"))
        if url.path.rstrip("/") == "/api":
            words = fold(args.get("q", "")).split()
            found = [p for p in PLACES if all(w in fold(" ".join(p[:6])) for w in words)] if words else []
        elif url.path.rstrip("/") == "/reverse":
            lat, lon = float(args["lat"]), float(args["lon"])
            found = sorted(PLACES, key=lambda p: math.hypot(p[7] - lat, (p[8] - lon) * math.cos(math.radians(lat))))[:1]
        else:
            self.send_error(404)
            return
        body = json.dumps({"type": "FeatureCollection", "features": [feature(p) for p in found[:limit]]}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Access-Control-Allow-Origin", "*")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 5187
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
