namespace WebSlinger;

// New: cable lines and 3D splats. Old: fibrous lines and flat splats.
public enum WebLookMode { New, Old }
