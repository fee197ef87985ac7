/*
 * Runs the game in-process for the tests on engine frames that each test steps itself. Creating a
 * Harness resets the static engine and game-server state, clears the saved game, picks a private
 * prefs file, starts a billing server on a free local port and loads a scene. Frames advances
 * fixed 1/30-second steps, and Until steps until a condition holds. Call, Find and State let tests
 * act and inspect. Dispose resets the engine, stops billing and deletes the prefs file. Tests
 * share static state, so parallel runs are disabled for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Example;
using Solitaire.Data;
using Solitaire.Global.Controller;
using Solitaire.Global.Model;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Starts the game as example/ does, on engine frames that tests step themselves.
    public class Harness : IDisposable
    {
        public readonly BillingServer Billing;
        public readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "solitaire-test-" + Guid.NewGuid() + ".json");

        public Harness(string scene = Scenes.ProfileScene, string prefsFile = null)
        {
            EngineHost.Reset();
            GameServer.Reset();
            // The game server opens and fills rooms quickly here; a test may set other timings after this.
            (GameServer.StartDelay, GameServer.OpponentDelay, GameServer.GameDuration, GameServer.ServerInteraction) = (300, 300, 300000, 0);
            // Clears the static saved game so a game left by an earlier test cannot be continued.
            typeof(StaticModel).GetProperty("SavedGame").SetValue(null, null);
            // A given prefs file replaces the fresh temp path, so a second harness can read the
            // first one's saved data.
            PlayerPrefs.FilePath = PrefsFile = prefsFile ?? PrefsFile;
            // Binding to port 0 makes the OS pick a free port. The listener is stopped at once so
            // the billing server can bind that port number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IPSettings.BillingPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Program.Billing = Billing = new BillingServer(IPSettings.BillingPort);
            Billing.Start();
            SceneSetup.RegisterAll();
            UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
            Frames(0.1f);
        }

        public void Frames(float seconds)
        {
            // Each step is 1/30 of a simulated second, so Frames(1) is about 30 frames and an
            // integer argument counts seconds, not frames. The 1 ms sleep gives background server
            // work real time to run.
            for (float t = 0; t < seconds; t += 1f / 30)
            {
                EngineHost.Frame(1f / 30);
                Thread.Sleep(1);
            }
        }

        // Steps frames until done; web and game-server answers take real time, so as many seconds of it (at least 10) are given too.
        public void Until(Func<bool> done, float maxSeconds = 15)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (float t = 0; !done(); t += 1f / 30)
            {
                // The assert fails only when both limits have passed: maxSeconds of simulated time
                // and the larger of 10 and maxSeconds of wall-clock time. The failure message
                // includes the current screen.
                Assert.True(t < maxSeconds || clock.Elapsed.TotalSeconds < Math.Max(10, maxSeconds), "timed out; screen:\n" + Program.Show());
                EngineHost.Frame(1f / 30);
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Single throws unless exactly one StateController is present.
        /// </summary>
        public string State => UnityEngine.Object.FindObjectsOfType<StateController>().Single().CurrentStateName;

        public void Call(string target, params string[] args)
        {
            string result = Program.Call(target, args);
            // Program.Call returns text starting with "called" only when the target was found and
            // run, so any other text fails the test.
            Assert.StartsWith("called", result);
        }

        /// <summary>
        /// Throws if no object of that type exists, unlike the null-returning Friend helper.
        /// </summary>
        public T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>().First();

        public void Dispose()
        {
            EngineHost.Reset();
            Billing.Stop();
            // Deleting the prefs file keeps saved games from carrying over into another test's
            // fresh path.
            File.Delete(PrefsFile);
        }
    }
}
