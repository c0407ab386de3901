namespace WebSlinger;

// Web colourway; the order matches WebSkins.All (Core casts the list index to it).
public enum WebSkin { Classic, Organic, Symbiote, CrimsonSymbiote, Electric, NanoTech, Noir, Toxic }
