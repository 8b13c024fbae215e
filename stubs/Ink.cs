// Stand-in for the ink runtime (Ink.Runtime): reads a small subset of ink's script syntax (see Story).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Ink.Runtime
{
    /// <summary>A choice on offer; text is also what Continue returns once it is chosen.</summary>
    public class Choice
    {
        public readonly string text;
        internal readonly string target;

        internal Choice(string text, string target)
        {
            this.text = text;
            this.target = target;
        }
    }

    /// <summary>The story's int variables, read by name.</summary>
    public class VariablesState
    {
        internal readonly Dictionary<string, int> values = new Dictionary<string, int>();

        /// <summary>The variable's value (a boxed int), or null when there is no such variable.</summary>
        public object this[string name] => values.TryGetValue(name, out int v) ? (object)v : null;
    }

    /// <summary>Position, pending choices, visit counts and variables; saved and restored as JSON.</summary>
    public class StoryState
    {
        internal string path = "";  // "" is the opening (lines before the first knot)
        internal int index;         // next line within path
        internal bool ended;
        internal string chosen;     // text of a chosen choice that Continue has not returned yet
        internal readonly List<Choice> choices = new List<Choice>();
        internal readonly Dictionary<string, int> visits = new Dictionary<string, int>();
        internal readonly VariablesState variables = new VariablesState();

        public int VisitCountAtPathString(string path) => visits.TryGetValue(path, out int n) ? n : 0;

        public string ToJson() => JsonSerializer.Serialize(new Snapshot
        {
            Path = path, Index = index, Ended = ended, Chosen = chosen,
            Choices = choices.ConvertAll(c => new[] { c.text, c.target }),
            Visits = visits, Variables = variables.values,
        });

        /// <summary>Replaces the whole state with one saved by ToJson.</summary>
        public void LoadJson(string json)
        {
            Snapshot s = JsonSerializer.Deserialize<Snapshot>(json) ?? throw new ArgumentException("ink: empty story state");
            path = s.Path ?? "";
            index = s.Index;
            ended = s.Ended;
            chosen = s.Chosen;
            choices.Clear();
            foreach (string[] c in s.Choices ?? new List<string[]>()) choices.Add(new Choice(c[0], c[1]));
            Refill(visits, s.Visits);
            Refill(variables.values, s.Variables);
        }

        static void Refill(Dictionary<string, int> into, Dictionary<string, int> from)
        {
            into.Clear();
            if (from != null) foreach (var pair in from) into[pair.Key] = pair.Value;
        }

        class Snapshot
        {
            public string Path { get; set; }
            public int Index { get; set; }
            public bool Ended { get; set; }
            public string Chosen { get; set; }
            public List<string[]> Choices { get; set; }
            public Dictionary<string, int> Visits { get; set; }
            public Dictionary<string, int> Variables { get; set; }
        }
    }

    /// <summary>
    /// Runs a script, one statement per line (trimmed; blank and // lines ignored):
    ///   VAR name = 0              an int variable
    ///   === Knot ===              a knot, path "Knot" (the closing === is optional)
    ///   = stitch                  a stitch of the current knot, path "Knot.stitch"
    ///   ~ Func("text", 1.5)       calls a bound function
    ///   ~ name = 1                sets a variable
    ///   {Func("x"): rest}         runs rest (text, ~ line or divert) when the call or variable is true / non-zero
    ///   * Choice text -> Path     a choice; choice lines in a row are offered together
    ///   -> Path                   a divert; -> DONE and -> END stop the flow
    ///   anything else             a text line, returned by Continue as written
    /// Lines before the first knot are the opening, where a new Story starts. The flow stops at the
    /// end of the current knot's own lines (those before its first stitch) or stitch's lines.
    /// </summary>
    public class Story
    {
        class Line
        {
            public char kind;  // 'T' text, 'F' call, 'S' set, 'D' divert, 'C' choice, '?' conditional, 'V' variable test
            public string text, name, target;
            public object[] args;
            public int value;
            public Line test, inner;  // for '?': the condition ('F' or 'V') and the line it guards
        }

        readonly Dictionary<string, List<Line>> content = new Dictionary<string, List<Line>>();
        readonly Dictionary<string, Func<object[], object>> functions = new Dictionary<string, Func<object[], object>>();

        public StoryState state { get; } = new StoryState();
        public VariablesState variablesState => state.variables;
        public List<Choice> currentChoices => state.choices;
        public string currentText { get; private set; } = "";
        public bool canContinue => state.chosen != null || (!state.ended && state.choices.Count == 0);

        public static implicit operator bool(Story story) => !(story is null);

        public Story(string text)
        {
            string knot = null, path = "";
            content[path] = new List<Line>();
            foreach (string raw in text.Split('\n'))
            {
                string s = raw.Trim();
                if (s.Length == 0 || s.StartsWith("//")) continue;
                if (s.StartsWith("VAR "))
                {
                    Match m = Must(s, @"^VAR\s+(\w+)\s*=\s*(-?\d+)$");
                    state.variables.values[m.Groups[1].Value] = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                    continue;
                }
                if (!s.StartsWith("="))
                {
                    content[path].Add(ParseLine(s));
                    continue;
                }
                if (s.StartsWith("=="))
                    path = knot = Must(s, @"^=+\s*(\w+)\s*=*$").Groups[1].Value;
                else if (knot == null)
                    throw Malformed(s);
                else
                    path = knot + "." + Must(s, @"^=\s*(\w+)$").Groups[1].Value;
                if (!content.TryAdd(path, new List<Line>())) throw new Exception("ink: duplicate path: " + path);
            }
            Settle();
        }

        public void BindExternalFunction<T>(string name, Action<T> f) =>
            functions[name] = a => { f(Arg<T>(name, a, 0, 1)); return null; };

        public void BindExternalFunction<T>(string name, Func<T, object> f) =>
            functions[name] = a => f(Arg<T>(name, a, 0, 1));

        public void BindExternalFunction<T1, T2>(string name, Action<T1, T2> f) =>
            functions[name] = a => { f(Arg<T1>(name, a, 0, 2), Arg<T2>(name, a, 1, 2)); return null; };

        /// <summary>Runs lines up to and including the next text line and returns it; "" at choices or the end.</summary>
        public string Continue()
        {
            string text = state.chosen;
            state.chosen = null;
            while (text == null)
            {
                Settle();
                if (!canContinue) text = "";
                else text = Run(content[state.path][state.index++]);
            }
            Settle();
            return currentText = text;
        }

        public void ChooseChoiceIndex(int index)
        {
            Choice choice = state.choices[index];
            Divert(choice.target);
            state.choices.Clear();
            state.chosen = choice.text;
        }

        public void ChoosePathString(string path)
        {
            if (string.IsNullOrEmpty(path) || !content.ContainsKey(path)) throw new Exception("ink: unknown path: " + path);
            state.choices.Clear();
            state.chosen = null;
            Divert(path);
            Settle();
        }

        // Follows diverts from the current position, then offers the choice block found there or marks the end.
        void Settle()
        {
            while (!state.ended && state.choices.Count == 0)
            {
                List<Line> lines = content[state.path];
                if (state.index >= lines.Count) state.ended = true;
                else if (lines[state.index].kind == 'D') Divert(lines[state.index].target);
                else if (lines[state.index].kind != 'C') return;
                else
                    for (int i = state.index; i < lines.Count && lines[i].kind == 'C'; i++)
                        state.choices.Add(new Choice(lines[i].text, lines[i].target));
            }
        }

        void Divert(string target)
        {
            if (target == "DONE" || target == "END")
            {
                state.ended = true;
                return;
            }
            if (target.Length == 0 || !content.ContainsKey(target)) throw new Exception("ink: unknown divert target: " + target);
            state.visits[target] = state.VisitCountAtPathString(target) + 1;
            state.path = target;
            state.index = 0;
            state.ended = false;
        }

        // Runs one line; returns its text if it is (or guards) a text line, else null.
        string Run(Line line)
        {
            switch (line.kind)
            {
                case 'T': return line.text;
                case 'F': Call(line); break;
                case 'S': state.variables.values[line.name] = line.value; break;
                case 'D': Divert(line.target); break;
                case '?': if (Truthy(line.test.kind == 'F' ? Call(line.test) : Variable(line.test.name))) return Run(line.inner); break;
            }
            return null;
        }

        object Call(Line call)
        {
            if (!functions.TryGetValue(call.name, out var f)) throw new Exception("ink: external function not bound: " + call.name);
            return f(call.args);
        }

        // A variable's value; a knot or stitch path gives its visit count, as in ink.
        object Variable(string name)
        {
            if (state.variables.values.TryGetValue(name, out int v)) return v;
            if (content.ContainsKey(name)) return state.VisitCountAtPathString(name);
            throw new Exception("ink: unknown variable: " + name);
        }

        static bool Truthy(object o)
        {
            if (o is bool b) return b;
            if (o is string s) return s.Length > 0;
            if (o is IConvertible) return Convert.ToDouble(o, CultureInfo.InvariantCulture) != 0;
            return o != null;
        }

        static T Arg<T>(string name, object[] args, int i, int count)
        {
            if (args.Length != count) throw new Exception($"ink: {name} takes {count} argument(s), got {args.Length}");
            return (T)Convert.ChangeType(args[i], typeof(T), CultureInfo.InvariantCulture);
        }

        static Line ParseLine(string s)
        {
            if (s.StartsWith("->"))
                return new Line { kind = 'D', target = Must(s, @"^->\s*([\w.]+)$").Groups[1].Value };
            if (s.StartsWith("*"))
            {
                Match m = Must(s, @"^\*\s*(.*?)\s*->\s*([\w.]+)$");
                return new Line { kind = 'C', text = m.Groups[1].Value, target = m.Groups[2].Value };
            }
            if (s.StartsWith("~"))
            {
                string body = s.Substring(1).Trim();
                Match m = Regex.Match(body, @"^(\w+)\s*=\s*(-?\d+)$");
                if (!m.Success) return ParseCall(body);
                return new Line { kind = 'S', name = m.Groups[1].Value, value = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) };
            }
            if (s.StartsWith("{"))
            {
                int colon = Find(s, ':', 0);
                if (colon < 0 || !s.EndsWith("}")) throw Malformed(s);
                string test = s.Substring(1, colon - 1).Trim(), rest = s.Substring(colon + 1, s.Length - colon - 2).Trim();
                if (rest.Length == 0) throw Malformed(s);
                Line inner = ParseLine(rest);
                if (inner.kind == 'C' || inner.kind == '?') throw Malformed(s);
                Line cond = test.Contains("(") ? ParseCall(test) : new Line { kind = 'V', name = Must(test, @"^[\w.]+$").Value };
                return new Line { kind = '?', test = cond, inner = inner };
            }
            return new Line { kind = 'T', text = s };
        }

        // Name("text", 1.5, ...) with "string" or number arguments.
        static Line ParseCall(string s)
        {
            Match m = Must(s, @"^(\w+)\s*\((.*)\)$");
            string inside = m.Groups[2].Value.Trim();
            var args = new List<object>();
            for (int start = 0; inside.Length > 0;)
            {
                int comma = Find(inside, ',', start);
                string a = (comma < 0 ? inside.Substring(start) : inside.Substring(start, comma - start)).Trim();
                if (a.Length >= 2 && a[0] == '"' && a[a.Length - 1] == '"') args.Add(a.Substring(1, a.Length - 2));
                else if (int.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) args.Add(i);
                else if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) args.Add(d);
                else throw Malformed(s);
                if (comma < 0) break;
                start = comma + 1;
            }
            return new Line { kind = 'F', name = m.Groups[1].Value, args = args.ToArray() };
        }

        // Index of the first c at or after start that is outside "quotes" and (parentheses), or -1.
        static int Find(string s, char c, int start)
        {
            bool quoted = false;
            int depth = 0;
            for (int i = start; i < s.Length; i++)
            {
                if (s[i] == '"') quoted = !quoted;
                else if (quoted) continue;
                else if (s[i] == c && depth == 0) return i;
                else if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
            }
            return -1;
        }

        static Match Must(string s, string pattern)
        {
            Match m = Regex.Match(s, pattern);
            return m.Success ? m : throw Malformed(s);
        }

        static Exception Malformed(string s) => new FormatException("ink: malformed line: " + s);
    }
}
