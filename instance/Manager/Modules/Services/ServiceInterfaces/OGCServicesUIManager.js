// The OGC Services page's client object: its code-behind (OGCServices.aspx.cs) sets the map,
// image and geodata services with an enabled OGC extension (Services: name, type, extension), the
// services' root URL and the word "of" for paging text.
var OGCServicesUIManager = {
    Services: [],
    ServicesRoot: "",
    OfTextString: ""
};
