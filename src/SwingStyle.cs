namespace WebSlinger;

// Swing-feel preset applied by Prefs.ApplyStyle; Custom keeps the user's own numbers.
public enum SwingStyle { Realistic, Movie, Fast, Custom }
