// Unity's part for one player: builds the scene from the command line's options, passes the player's input
// and tells what the screen shows. Commands:
//   press <object> <Method> [args]   a button: calls that public method of a component on the scene object
//                                     (arguments: numbers, true/false, text in "quotes", or scene object names)
//   type <object> <text>             typing into an InputField
//   key <KeyCode>                    a key press (e.g. key Escape)
//   wait <seconds>                   lets the frames run
//   show                             prints the screen
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo.Example
{
    /// <summary>
    /// Builds a fresh scene from command-line options, then runs the text commands described above
    /// against it.
    /// </summary>
    public class Player
    {
        public const string Usage = "options: --data <folder> --server <url> --smartfox <host:port> --debug on";

        public Player(params string[] args)
        {
            SceneOptions options = new SceneOptions();
            // Options come in name/value pairs, so the loop steps by two.
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                // A last option with no value switches on null, which no case matches, so it
                // throws the usage text just like an unknown option.
                switch (value == null ? null : args[i])
                {
                    case "--data": options.dataFolder = value; break;
                    case "--server": options.server = value; break;
                    case "--smartfox":
                        string[] address = value.Split(':');
                        if (address.Length != 2 || !int.TryParse(address[1], out options.smartFoxPort))
                        {
                            throw new ArgumentException(Usage);
                        }
                        options.smartFoxHost = address[0];
                        break;
                    // Any value other than exactly "on" turns debug off.
                    case "--debug": options.debug = value == "on"; break;
                    default: throw new ArgumentException(Usage);
                }
            }
            // Build resets the engine first, so every Player starts from a new scene.
            Scene.Build(options);
        }

        public void Step(float deltaTime)
        {
            Engine.Step(deltaTime);
        }

        // Runs one command; returns how long the frames should run after it
        public float Do(string line)
        {
            // Quoted text becomes one word without its quotes, and everything else splits on
            // whitespace: press login Submit "my name" 3 gives press, login, Submit, my name, 3.
            List<string> words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
            // A blank line has no words and counts as "", which changes nothing and lets no frames
            // run.
            switch (words.Count == 0 ? string.Empty : words[0])
            {
                case "press":
                    Press(words[1], words[2], words.Skip(3).ToArray());
                    // A button or key press is followed by one second of frames so its effects can
                    // play out.
                    return 1;
                case "type":
                    // The text words are joined again with single spaces, so runs of spaces
                    // collapse unless they sit inside quotes.
                    Object(words[1], typeof(InputField)).GetComponent<InputField>().text = string.Join(" ", words.Skip(2));
                    return 0;
                case "key":
                    // Enum.Parse matches the KeyCode name case-sensitively and throws on an
                    // unknown name.
                    Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    return 1;
                case "wait":
                    // Invariant culture makes "0.5" always mean half a second, whatever the
                    // machine's locale.
                    return float.Parse(words[1], CultureInfo.InvariantCulture);
                case "show":
                case "":
                    return 0;
                default:
                    throw new ArgumentException("commands: press, type, key, wait, show, quit");
            }
        }

        // A scene object by name ("parent/child" where names repeat), one holding the given component first, then an active one
        static GameObject Object(string path, Type holding)
        {
            // The first name is compared against the object's direct parent and the last against
            // the object itself.
            string[] names = path.Split('/');
            GameObject found = Engine.AllObjects()
                .Where(go => go.name == names[names.Length - 1] && (names.Length == 1 || (go.transform.parent != null && go.transform.parent.name == names[0])))
                .OrderBy(go => holding != null && go.GetComponent(holding) == null).ThenBy(go => !go.activeInHierarchy).FirstOrDefault();
            if (found == null)
            {
                throw new ArgumentException("no object named " + path);
            }
            return found;
        }

        static void Press(string target, string method, string[] args)
        {
            MethodInfo info = null;
            // Active objects are searched first, and the first component with a public method of
            // that name and argument count wins. info is set inside the predicate, and
            // FirstOrDefault stops at the match, so it belongs to the returned component.
            MonoBehaviour component = Engine.AllObjects().Where(go => go.name == target).OrderBy(go => !go.activeInHierarchy)
                .SelectMany(go => go.GetComponents<MonoBehaviour>())
                .FirstOrDefault(c => (info = c.GetType().GetMethods().FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length)) != null);
            if (component == null)
            {
                throw new ArgumentException(target + " has no button " + method + " taking " + args.Length + " arguments");
            }
            ParameterInfo[] parameters = info.GetParameters();
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                // A GameObject argument is any object of that name, a component argument is taken
                // from an object holding it, and anything else is converted from text in invariant
                // culture ("true", "2.5").
                values[i] = type == typeof(GameObject) ? Object(args[i], null)
                    : typeof(Component).IsAssignableFrom(type) ? Object(args[i], type).GetComponent(type)
                    : Convert.ChangeType(args[i], type, CultureInfo.InvariantCulture);
            }
            info.Invoke(component, values);
        }

        // What the screen shows: a first line with the open menus and popups, then every active text
        public string Screen()
        {
            // Objects hidden by themselves or by any parent are left out of every part of the
            // screen.
            GameObject[] active = Engine.AllObjects().Where(go => go.activeInHierarchy).ToArray();
            // GetComponent<Menu> also finds menu subclasses, so every open menu is listed by its
            // object's name.
            return "menus: " + string.Join(", ", active.Where(go => go.GetComponent<Menu>() != null).Select(go => go.name))
                + " | popups: " + string.Join(", ", active.Where(go => Scene.Popups.Contains(go.name)).Select(go => go.name))
                + string.Join(string.Empty, active.Select(go => go.GetComponent<Text>())
                    .Where(t => t != null && t.enabled && !string.IsNullOrEmpty(t.text))
                    .Select(t => "\n  " + (t.transform.parent != null ? t.transform.parent.name + "/" : string.Empty) + t.name + ": " + t.text.Replace("\n", " ")));
        }
    }
}
