// The start: does the engine's part (billing stand-in, scenes, frames in real time) and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Solitaire.Data;
using Solitaire.Game.View;
using Solitaire.Global.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        const float FrameTime = 1f / 30f;

        public static void Main()
        {
            var billing = new BillingServer(IPSettings.BillingPort);
            billing.Start();
            SceneSetup.RegisterAll();
            UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.ProfileScene);
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            var clock = Stopwatch.StartNew();
            double waitUntil = 0, last = 0;
            while (!EngineHost.QuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.Frame((float)(now - last));
                last = now;
                if (now >= waitUntil && lines.TryTake(out var command))
                    waitUntil = now + Run(command);
                else if (now >= waitUntil && lines.IsCompleted)
                    break;
                Thread.Sleep((int)(FrameTime * 1000));
            }
            billing.Stop();
        }

        // Runs one typed command; returns the seconds to wait before the next one.
        public static float Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return 0;
            try
            {
                switch (words[0])
                {
                    case "wait": return float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
                    case "key": EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1])); break;
                    case "show": Console.WriteLine(Show()); break;
                    case "quit": Application.Quit(); break;
                    case "call": Console.WriteLine(Call(words[1], words.Skip(2).ToArray())); break;
                    default: Console.WriteLine("commands: call Type.Method [args], wait SECONDS, key NAME, show, quit"); break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
            return 0;
        }

        // Invokes a public method of the active component of that type, as the scene's button would.
        public static string Call(string target, string[] args)
        {
            int dot = target.LastIndexOf('.');
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            var component = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .FirstOrDefault(c => c.GetType().Name == typeName && c.isActiveAndEnabled);
            if (component == null)
                return "no active " + typeName;
            var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            var values = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum
                ? Enum.Parse(p.ParameterType, args[i])
                : Convert.ChangeType(args[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            var result = method.Invoke(component, values);
            return "called " + target + (result != null ? " -> " + result : "");
        }

        // What the screen holds: the active state, the active texts and buttons, the cards face up or down.
        public static string Show()
        {
            var sb = new StringBuilder();
            foreach (var controller in UnityEngine.Object.FindObjectsOfType<StateController>())
                sb.AppendLine("state: " + controller.CurrentStateName);
            foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>())
                if (text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text))
                    sb.AppendLine("text " + text.name + ": " + text.text);
            sb.AppendLine("buttons: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Button>()
                .Where(b => b.gameObject.activeInHierarchy && b.interactable).Select(b => b.name)));
            var cards = UnityEngine.Object.FindObjectsOfType<CardView>().Where(c => c.gameObject.activeInHierarchy && c.Card != null);
            if (cards.Any())
                sb.AppendLine("cards: " + string.Join(" ", cards.Select(c => c.Card + (c.FaceUp ? "" : "(down)"))));
            return sb.ToString().TrimEnd();
        }
    }
}
