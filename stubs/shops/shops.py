#!/usr/bin/env python3
"""Stand-in for the shop sites www.wristwatch.com, www.zappos.com and www.ikea.com.

An HTTP server used as the HTTP proxy (http_proxy=http://127.0.0.1:PORT): it answers as those
three hosts, rendering every page from the catalog file given on its command line, in the
markup that the library's parsers read. Unknown paths answer 404.

    python3 stubs/shops/shops.py CATALOG.json [PORT]

It prints "listening on PORT" once it is ready; PORT 0 (the default) takes a free port.
"""
import html
import json
import re
import struct
import sys
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote_plus, urlsplit

CATALOG = {}


def esc(text):
    return html.escape(str(text), quote=True)


def slug(name):
    return re.sub(r"[^a-z0-9]+", "-", name.lower()).strip("-")


def page(body, head="", body_id=""):
    bid = f' id="{body_id}"' if body_id else ""
    return f"<html><head>{head}</head><body{bid}>{body}</body></html>"


def png(seed):
    """A small PNG whose colour follows the seed."""
    r, g, b = (zlib.crc32(seed.encode()) >> s & 255 for s in (0, 8, 16))
    raw = b"".join(b"\0" + bytes((r, g, b)) * 8 for _ in range(8))

    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))

    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 8, 8, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b""))


def pages_of(items, number):
    size = CATALOG.get("pageSize", 10)
    count = max(1, (len(items) + size - 1) // size)
    return items[(number - 1) * size:number * size], count


# ---------------------------------------------------------------- www.wristwatch.com
WW = "http://www.wristwatch.com"


def ww_products(brand, category=None):
    return [p for p in CATALOG["wristwatch"]["products"]
            if p["brand"] == brand and (category is None or p.get("category") == category)]


def ww_listing(url, items, number):
    shown, count = pages_of(items, number)
    lis = ""
    for p in shown:
        price = (f'<div class="priceBlock"><dl><dt>Price</dt><dd class="price">{esc(p["price"])}</dd></dl></div>'
                 if p.get("listPrice", True) else "")
        lis += (f'<li><input type="hidden" name="miniDetailAsin" value="{esc(p["id"])}"/>'
                f'<a href="{WW}/product/{quote(p["id"])}">{esc(p["name"])} #{esc(p["item"])}</a>{price}</li>')
    nxt = (f'<div class="searchPagination"><ul><li class="page">{number}</li>'
           f'<li class="nextPage"><a href="{url}?page={number + 1}">Next</a></li></ul></div>'
           if number < count else f'<div class="searchPagination"><ul><li class="page">{number}</li></ul></div>')
    return (f'<div id="searchHeader">"we found {len(items)} items"</div>'
            f'<div id="searchResultsContainer"><ul>{lis}</ul></div>{nxt}')


def wristwatch(path, query):
    ww = CATALOG["wristwatch"]
    brands = {slug(b["name"]): b for b in ww["brands"]}
    parts = [p for p in path.split("/") if p]
    number = int(query.get("page", ["1"])[0])
    if not parts:
        return 200, page(f'<div id="header"><iframe src="{WW}/brands/select"></iframe></div>')
    if parts == ["brands", "select"]:
        options = "".join(f'<option value="/brand/{slug(b["name"])}">{esc(b["name"])}</option>' for b in ww["brands"])
        return 200, page(f'<div class="selectBrand"><select><option selected="selected">Select a brand</option>'
                         f'{options}</select></div>')
    if parts[0] == "brand" and len(parts) == 2 and parts[1] in brands:
        b = brands[parts[1]]
        url = f"{WW}/brand/{parts[1]}"
        if b.get("categories"):
            hidden = ' style="display: none;"'
            lis = "".join(f'<li{hidden if c.get("hidden") else ""}><a href="{url}/{slug(c["name"])}">\n {esc(c["name"])} \n</a></li>'
                          for c in b["categories"])
            return 200, page(f'<div id="center-2"><div class="dynamicMenu"><div class="dynamicMenuWidgetItems">'
                             f'<ul>{lis}</ul></div></div></div>')
        items = ww_products(b["name"])
        if not items:
            return 200, page(f'<div id="center-2"><div id="search-results-2">\n We\'re sorry, but there are no '
                             f'items available in the {esc(b["name"])} brand.</div></div>')
        return 200, page(f'<div id="center-2"><div id="search-results-2">{ww_listing(url, items, number)}</div></div>')
    if parts[0] == "brand" and len(parts) == 3 and parts[1] in brands:
        b = brands[parts[1]]
        for c in b.get("categories", []):
            if slug(c["name"]) == parts[2]:
                items = ww_products(b["name"], c["name"])
                return 200, page(ww_listing(f"{WW}/brand/{parts[1]}/{parts[2]}", items, number))
    if parts[0] == "product" and len(parts) == 2:
        for p in ww["products"]:
            if p["id"] == parts[1]:
                images = ", ".join('"' + f"{WW}/images/{p['id']}-{i}.png".replace("/", "\\/") + '"'
                                   for i in range(1, p.get("images", 1) + 1))
                return 200, page(
                    f'<div id="center-2"><div id="imageBody"><script type="text/javascript">'
                    f'var images = [{images}];</script></div></div>'
                    f'<div id="right-2"><dl><dt>Item No.</dt><dd>{esc(p["item"])}</dd></dl></div>'
                    f'<div id="right-6"><dl><dd class="price"><span>Our Price:</span> {esc(p["price"])}</dd></dl></div>'
                    f'<div id="right-15"><span>{esc(p["description"])}</span></div>')
    if parts[0] == "images" and len(parts) == 2:
        return 200, png(parts[1])
    return 404, None


# ---------------------------------------------------------------- www.zappos.com
def zappos(path, query):
    zp = CATALOG["zappos"]
    brands = {slug(b["name"]): b for b in zp["brands"]}
    parts = [p for p in path.split("/") if p]
    if parts == ["c", "top-searches"]:
        letters = sorted({b["name"][0].upper() for b in zp["brands"]})
        links = "".join(f'<a href="/brands/{l}">{l}</a> ' for l in letters)
        return 200, page(f'<div id="header"><div id="azBrandIndex"><a href="/brands">All</a> {links}</div></div>')
    if len(parts) == 2 and parts[0] == "brands":
        lis = "".join(f'<li><a href="/b/{slug(b["name"])}">{esc(b["name"])}</a></li>'
                      for b in sorted(zp["brands"], key=lambda b: b["name"]) if b["name"][0].upper() == parts[1])
        return 200, page(f'<div id="wrap"><div id="content"><div id="brandLetter"><ul>{lis}</ul></div></div></div>')
    if len(parts) == 2 and parts[0] == "b" and parts[1] in brands:
        b = brands[parts[1]]
        uls = ""
        for group in b.get("categories", []):
            lis = ""
            for name in [group["name"]] + group.get("subs", []):
                lis += f'<li><a href="/{parts[1]}/{slug(name)}">{esc(name)}</a></li>'
            nested = "".join(f'<li><a href="/{parts[1]}/{slug(n)}">{esc(n)}</a></li>' for n in group.get("nested", []))
            if nested:
                lis = lis[:-5] + f'<ul class="levelTwo">{nested}</ul></li>'
            uls += f'<ul class="levelOne">{lis}</ul>'
        return 200, page(f'<div id="wrap"><div id="content"><div id="brandCategories">'
                         f'<div class="stripeInner innerShadow">{uls}</div></div></div></div>')
    if len(parts) == 2 and parts[0] in brands:
        b = brands[parts[0]]
        names = [n for g in b.get("categories", []) for n in [g["name"]] + g.get("subs", []) + g.get("nested", [])]
        category = next((n for n in names if slug(n) == parts[1]), None)
        if category is None:
            return 404, None
        items = [p for p in zp["products"] if p["brand"] == b["name"] and p["category"] == category]
        number = int(query.get("p", ["1"])[0])
        shown, count = pages_of(items, number)
        links = ""
        for p in shown:
            price = f'{p["salePrice"]} {p["price"]}' if p.get("salePrice") else p["price"]
            sale = '<span class="badge">SALE!</span>' if p.get("salePrice") else ""
            links += (f'<a href="/p/{quote(p["id"])}"><span class="brandName">{esc(p["brand"])}</span>'
                      f'<span class="productName">{esc(p["name"])}</span>'
                      f'<span class="productPrice">{esc(price)}</span>{sale}</a>')
        pager = "".join(f" {i} " if i == number else f'<a href="/{parts[0]}/{parts[1]}?p={i}">{i}</a>'
                        for i in range(1, count + 1))
        return 200, page(f'<div id="searchHeader">"we found {len(items)} items"</div>'
                         f'<div id="searchResults">{links}</div><div class="pagination">{pager}</div>')
    return 404, None


# ---------------------------------------------------------------- www.ikea.com
IKEA = "http://www.ikea.com"


def ikea_frame(inner):
    return f'<div id="allContent"><div id="mainPadding"><div id="main">{inner}</div></div></div>'


def ikea_product(p):
    head = (f'<meta name="description" content="{esc(p["description"])}"/>'
            f'<meta name="partnumber" content="{esc(p["partNumber"])}"/>')
    body = ikea_frame(
        f'<div class="rightContent"><div id="pipContainer">'
        f'<div id="leftMainContainer"><div id="mainImgConatiner">'
        f'<img id="productImg" src="/PIAimages/{p["partNumber"]}.png"/></div></div>'
        f'<div id="rightNavContainer"><div id="rightNavInfoDiv">'
        f'<div id="productInfoWrapper1"><div id="productInfoWrapper2">'
        f'<h1><div class="productName" id="name">{esc(p["name"])}</div></h1>'
        f'<div class="priceContainer"><div id="prodPrice"><span class="packagePrice" id="price1">{esc(p["price"])}</span>'
        f'</div></div></div></div>'
        f'<div class="itemNumber"><div id="itemNumber" class="floatLeft">{esc(p["item"])}</div></div>'
        f'</div></div></div></div>')
    return page(body, head, "productDisplay")


def ikea(path, query):
    products = {p["partNumber"]: p for p in CATALOG["ikea"]["products"]}
    parts = [p for p in path.split("/") if p]
    if parts[:2] != ["jp", "ja"]:
        return 404, None
    parts = parts[2:]
    if parts == ["search"]:
        keyword = unquote_plus(query.get("query", [""])[0]).strip().lower()
        found = [p for p in products.values()
                 if keyword and (keyword in p["name"].lower() or keyword in p["description"].lower())]
        if not found:
            return 404, None
        if len(found) == 1 and found[0]["name"].lower() == keyword:
            return 200, ikea_product(found[0])
        cells = "".join(
            f'<td><div class="productContainer"><div class="image"><div class="productTitle">'
            f'<a href="/jp/ja/catalog/products/{p["partNumber"]}/">{esc(p["name"])}</a></div></div></div></td>'
            for p in found)
        return 200, page(ikea_frame(f'<div class="rightContent"><div id="productsContainer">'
                                    f'<table id="productsTable"><tr>{cells}</tr></table></div></div>'))
    if parts[:2] == ["catalog", "products"] and len(parts) == 3:
        if parts[2] in products:
            return 200, ikea_product(products[parts[2]])
        return 200, page(ikea_frame('<div id="erroPage">The product was not found.</div>'))
    if parts[:3] == ["iows", "catalog", "availability"] and len(parts) == 4 and parts[3] in products:
        stores = ""
        for s in products[parts[3]].get("stores", []):
            forecasts = "".join(f'<forcast><availableStock>{f["stock"]}</availableStock>'
                                f'<validDate>{f["date"]}</validDate></forcast>' for f in s.get("forecasts", []))
            stores += (f'<localStore buCode="{s["buCode"]}"><stock><availableStock>{s["stock"]}</availableStock>'
                       f'<validDate>{s["validDate"]}</validDate><forecasts>{forecasts}</forecasts></stock></localStore>')
        return 200, ("text/xml; charset=utf-8",
                     f'<?xml version="1.0" encoding="UTF-8"?><ikea-rest><availability>{stores}</availability></ikea-rest>')
    return 404, None


def ikea_image(path):
    m = re.fullmatch(r"/PIAimages/(\w+)\.png", path)
    return (200, png(m.group(1))) if m else (404, None)


SITES = {"www.wristwatch.com": wristwatch, "www.zappos.com": zappos, "www.ikea.com": ikea}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "").split(":")[0]).lower()
        path = re.sub("/+", "/", url.path or "/")
        query = parse_qs(url.query)
        if host == "www.ikea.com" and path.startswith("/PIAimages/"):
            status, content = ikea_image(path)
        elif host in SITES:
            status, content = SITES[host](path, query)
        else:
            status, content = 404, None
        ctype = "text/html; charset=utf-8"
        if isinstance(content, tuple):
            ctype, content = content
        if isinstance(content, bytes):
            ctype = "image/png"
        if content is None:
            content = page("<h1>404 Not Found</h1>")
        data = content if isinstance(content, bytes) else content.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, fmt, *args):
        pass


def main():
    global CATALOG
    with open(sys.argv[1], encoding="utf-8") as f:
        CATALOG = json.load(f)
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 0
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.daemon_threads = True
    print(f"listening on {server.server_port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
