// The start: does the engine's part (billing stand-in, scenes, frames in real time) and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using com.playGenesis.VkUnityPlugin;
using Facebook.Unity;
using Solitaire;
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

        public static BillingServer Billing;

        public static void Main()
        {
            Billing = new BillingServer(IPSettings.BillingPort);
            Billing.Start();
            // The world around: the VK and Facebook friends who play are online on the game server.
            foreach (var u in VkApi.Users.Where(u => u.Plays).Skip(1))
                GameServer.Friends.Add(new NetworkingPeerExtension.Friend { id = (int)u.Id, username = u.FirstName + " " + u.LastName });
            foreach (var u in FB.Users.Where(u => u.Plays).Skip(1))
                GameServer.Friends.Add(new NetworkingPeerExtension.Friend { id = int.Parse(u.Id), username = u.Name });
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
            Billing.Stop();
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
                    case "click": Console.WriteLine(Click(words[1])); break;
                    case "push": OneSignal.Deliver(words.Skip(1).Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => (object)p[1])); break;
                    case "billing": SetAccount(words.Skip(1).Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => int.Parse(p[1]))); break;
                    default: Console.WriteLine("commands: call Type.Method [args], click NAME, push KEY=VALUE..., billing balance=N offer=N, wait SECONDS, key NAME, show, quit"); break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
            return 0;
        }

        // The billing server's operator sets this device's account; the game sees it at its next init or get_info.
        static void SetAccount(Dictionary<string, int> values)
        {
            var account = Billing.GetAccount(DeviceID.GenerateDeviceUID());
            if (values.TryGetValue("balance", out int balance))
                account.Balance = balance;
            if (values.TryGetValue("offer", out int offer))
                account.Offer = offer;
        }

        // Invokes a public method of the active component of that type, as the scene's button would.
        // "Type#N" picks the N-th active one, "Type#Name" the one of that name or text (spaces left out),
        // e.g. Toggle#MagnetButton, CardView#SevenofSpades; a pointer event is given as "x,y".
        public static string Call(string target, string[] args)
        {
            int dot = target.LastIndexOf('.');
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1), key = null;
            if (typeName.Contains('#'))
            {
                key = typeName.Substring(typeName.IndexOf('#') + 1);
                typeName = typeName.Substring(0, typeName.IndexOf('#'));
            }
            var active = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .Where(c => c.GetType().Name == typeName && c.isActiveAndEnabled);
            var component = key == null ? active.FirstOrDefault() : int.TryParse(key, out int n)
                ? active.ElementAtOrDefault(n) : active.FirstOrDefault(c => c.name == key || c.ToString().Replace(" ", "") == key);
            // Without such a component, a static class of that name (e.g. the stand-in GameServer) is called as its host would,
            // or the object one of its properties holds (e.g. StaticModel.VK).
            var path = typeName.Split('.');
            var type = component != null ? component.GetType()
                : typeof(GameServer).Assembly.GetTypes().FirstOrDefault(t => t.Name == path[0] && t.IsAbstract && t.IsSealed);
            if (type == null)
                return "no active " + typeName;
            object owner = component;
            foreach (var property in path.Skip(1))
                type = (owner = type.GetProperty(property).GetValue(owner)).GetType();
            var method = type.GetMethods((owner != null ? BindingFlags.Instance : BindingFlags.Static) | BindingFlags.Public)
                .First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            var values = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum
                ? Enum.Parse(p.ParameterType, args[i])
                : p.ParameterType == typeof(UnityEngine.EventSystems.PointerEventData) ? Pointer(args[i])
                : Convert.ChangeType(args[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            var result = method.Invoke(owner, values);
            if (result is System.Collections.IEnumerable list && !(result is string))
                result = list.Cast<object>().Count() + ": " + string.Join(", ", list.Cast<object>());
            return "called " + target + (result != null ? " -> " + result : "");
        }

        static object Pointer(string xy)
        {
            var v = xy.Split(',').Select(a => float.Parse(a, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new UnityEngine.EventSystems.PointerEventData { position = new Vector2(v[0], v[1]) };
        }

        // Taps the active button (or flips the toggle) of that name, as a touch on the screen would.
        public static string Click(string name)
        {
            var target = UnityEngine.Object.FindObjectsOfType<Selectable>()
                .FirstOrDefault(s => s.name == name && s.gameObject.activeInHierarchy && s.interactable);
            if (target is Toggle toggle)
                toggle.isOn = !toggle.isOn;
            else if (target is Button button)
                button.onClick.Invoke();
            else
                return "no active " + name;
            return "clicked " + name;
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
