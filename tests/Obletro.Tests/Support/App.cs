using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Obletro.Host;
using UnityEngine;

namespace Obletro.Tests.Support
{
    /// <summary>
    /// The program as the host joins it: fresh data folders, the scene loaded, frames stepped, console commands.
    /// Errors and exceptions logged through Debug are collected.
    /// </summary>
    public sealed class App : IDisposable
    {
        public readonly List<string> Errors = new List<string>();
        public readonly Scene Scene;
        public readonly string DataPath = Directory.CreateTempSubdirectory("obletro-test").FullName;

        public App(bool loadScene = true)
        {
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataPath);
            PlayerPrefs.Reload();
            EngineLoop.FixedDeltaTime = null;
            EngineLoop.Install();
            UnityEngine.Debug.LogReceived += OnLog;
            if (loadScene)
                Scene = SceneBuilder.Load();
        }

        void OnLog(LogType type, string message)
        {
            if (type == LogType.Error || type == LogType.Exception)
                lock (Errors)
                    Errors.Add(message);
        }

        /// <summary>Runs frames until the condition holds; false if it did not within the time.</summary>
        public bool RunUntil(Func<bool> condition, float seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    return false;
                Frames.Step();
            }
            return true;
        }

        /// <summary>One host command; returns what it printed.</summary>
        public string Do(string command)
        {
            var output = new StringWriter();
            Commands.Execute(command, output);
            return output.ToString();
        }

        /// <summary>Logs in with the app's own account and waits for the welcome line.</summary>
        public void Login()
        {
            Do("call OAuthAuthorizer.Login");
            if (!RunUntil(() => Do("show UserNameText").Contains("Welkom")))
                throw new TimeoutException("login did not finish: " + string.Join("\n", Errors));
        }

        public void Dispose()
        {
            UnityEngine.Debug.LogReceived -= OnLog;
            EngineLoop.Reset();
        }
    }
}
