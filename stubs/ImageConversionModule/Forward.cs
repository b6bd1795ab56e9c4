// Stand-in for the Unity engine's UnityEngine.ImageConversionModule assembly: it forwards ImageConversion to the Unity stand-in.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(UnityEngine.ImageConversion))]
