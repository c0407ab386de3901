namespace WebSlinger;

// What a web shot at the open sky does: flies on, hangs from a point in the sky, or pours down as a stream.
public enum SkyWebMode { EndlessLine, AimAtTarget, PourAndFall }
