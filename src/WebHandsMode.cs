namespace WebSlinger;

// Which hands may shoot webs (Prefs.HandAllowed).
public enum WebHandsMode { Both, RightOnly, LeftOnly }
