// Client-side helpers for the tile address function that MapResource.GetJavaScriptMapMethod writes.
var ESRI = ESRI || {};
ESRI.ADF = ESRI.ADF || {};
ESRI.ADF.Layers = ESRI.ADF.Layers || {};

ESRI.ADF.Layers.VirtualEarth = {
    // One quadkey digit per level, from the most significant bit down: bit i of column adds 1,
    // bit i of row adds 2. The level is zero-based.
    tileToQuadKey: function (column, row, level) {
        var quadKey = "";
        for (var i = level + 1; i > 0; i--) {
            var mask = 1 << (i - 1);
            var cell = 0;
            if ((column & mask) !== 0) cell++;
            if ((row & mask) !== 0) cell += 2;
            quadKey += cell;
        }
        return quadKey;
    },

    // The tile address from the template, as TileFunctionality.Draw builds it.
    getTileUrl: function (uriTemplate, subdomains, token, column, row, level) {
        var subdomain = subdomains[(level + column + row) % subdomains.length];
        return uriTemplate
            .replace("{token}", token)
            .replace("{quadkey}", ESRI.ADF.Layers.VirtualEarth.tileToQuadKey(column, row, level))
            .replace("{subdomain}", subdomain);
    }
};
