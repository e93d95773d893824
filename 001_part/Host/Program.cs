// Does Unity's part for the studio: it creates the start-up objects that the studio's scene holds,
// then runs the player loop of the engine stand-in on this console (see README for the input lines).
using System;
using UnityEngine;

AppStart appStart = new GameObject("AppStart").AddComponent<AppStart>();
appStart.AppConfig = CommonConfig.Load();
new GameObject("PromiseEvent").AddComponent<PromiseEvent>();
new GameObject("SetWindowText").AddComponent<SetWindowText>();

StandInPlayer.Run(Console.In);
