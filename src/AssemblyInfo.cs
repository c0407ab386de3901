using MelonLoader;

[assembly: MelonInfo(typeof(WebSlinger.Core), WebSlinger.Core.ModName, "1.0.0", "WebSlinger")]
[assembly: MelonGame("Stress Level Zero", "BONELAB")]
