using System.Globalization;
using UnityEngine;

// Does Unity's part: builds the scene, then runs its frames at a fixed step, as fast as it can,
// for the game seconds given (65 by default, long enough for one health check). The console shows
// what the scripts log.
const float step = 0.02f;
float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 65f;

Scene.Build();
for (int frame = 0; frame < (int)(seconds / step); frame++)
    Engine.Frame(step);
