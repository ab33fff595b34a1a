// Stand-in for the maker's framework and kernel: the interpreter command sets the configuration
// registers. Only what a configuration here uses does something; the other sets register nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using TorneTec.Hbc.Data;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    public static class FunctorCommands
    {
        public static void AddCommands(SimpleInterpreter sI, Functor<string, string> name) { }
        public static void AddCommands<T>(SimpleInterpreter sI, Functor<string, string> name) { }
    }

    public static class SignalChainCommands
    {
        public static void AddCommands<T>(SimpleInterpreter sI, Functor<string, string> name) { }
    }

    public static class SetCommands<T>
    {
        public static void AddCommands(string dynEnv, SimpleInterpreter sI, Functor<string, string> name) { }
    }
}

namespace torneTec.Common.Foundation.GraphAlgorithms.SimpleInterpreter
{
    using SimpleInterpreter = BasicDataStructures.SimpleInterpreter.SimpleInterpreter;

    public static class BasicCommands<T>
    {
        public static void AddCommands(string dynEnv, SimpleInterpreter sI, Functor<string, string> name) { }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    using SimpleInterpreter = SimpleInterpreter.SimpleInterpreter;

    public static class PropertyCommands
    {
        public static void AddCommands(SimpleInterpreter sI, Functor<string, string> name) { }
        public static void AddCommands<T>(SimpleInterpreter sI, Functor<string, string> name) { }
        public static void AddCommands<T1, T2>(SimpleInterpreter sI, Functor<string, string> name) { }
        public static void AddCommands<T1, T2, T3>(SimpleInterpreter sI, Functor<string, string> name) { }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    using SimpleInterpreter = SimpleInterpreter.SimpleInterpreter;

    public static class ForestCommands
    {
        public static void AddCommands<T>(SimpleInterpreter sI, Functor<string, string> name) { }

        /// <summary>
        /// Registers GroupedForest; its children have the roles Forest (or a functor of the Args
        /// giving it), GroupFunctor, Comparer (optional) and CreateGroup; see GroupedForest.
        /// </summary>
        public static void AddCommands<T, R>(SimpleInterpreter sI, Functor<string, string> name) where T : class
        {
            var cmd = new DocumentedCommand("Forest with children of equal group keys under group nodes");
            cmd.CommandFunctor = node =>
            {
                var roles = node.ChildNodes.OfType<XmlElement>().ToDictionary(n => sI.GetRoleAttribute(n),
                    n => SimpleInterpreter.ApplyToArgs(sI.Interpret(n), sI.VariableContents("Args")));
                object comparer;
                roles.TryGetValue("Comparer", out comparer);
                return new GroupedForest<T, R>((IForest<T>)roles["Forest"], (Functor<T, T, R>)roles["GroupFunctor"],
                    (IEqualityComparer<R>)comparer ?? EqualityComparer<R>.Default, (Delegate)roles["CreateGroup"]);
            };
            sI.AddInterpreterFunctor(name("GroupedForest"), cmd);
        }
    }

    /// <summary>
    /// A forest whose children (and top nodes, parent null) with equal group keys sit under one group
    /// node, placed where the first of them was. A key that is null or that the comparer finds equal
    /// to null means no group. createGroup(forest, parent, children, key) makes the group node.
    /// </summary>
    public class GroupedForest<T, R> : IForest<T> where T : class
    {
        private readonly IForest<T> forest;
        private readonly Functor<T, T, R> key;
        private readonly IEqualityComparer<R> comparer;
        private readonly Delegate createGroup;
        private readonly ConditionalWeakTable<T, List<T>> groups = new ConditionalWeakTable<T, List<T>>();

        public GroupedForest(IForest<T> forest, Functor<T, T, R> key, IEqualityComparer<R> comparer, Delegate createGroup)
        {
            this.forest = forest;
            this.key = key;
            this.comparer = comparer;
            this.createGroup = createGroup;
        }

        public IEnumerable<T> TopNodes { get { return Group(null, forest.TopNodes); } }

        public IEnumerable<T> Children(T node)
        {
            List<T> members;
            return groups.TryGetValue(node, out members) ? members : Group(node, forest.Children(node));
        }

        public event VoidFunctor<object, EventArgs> Changed
        {
            add { forest.Changed += value; }
            remove { forest.Changed -= value; }
        }

        private IEnumerable<T> Group(T parent, IEnumerable<T> children)
        {
            var slots = new List<Functor<T>>();
            var keys = new List<R>();
            var members = new List<List<T>>();
            foreach (T child in children)
            {
                R k = key(parent, child);
                int i = keys.FindIndex(x => comparer.Equals(x, k));
                if (k == null || comparer.Equals(k, default(R)))
                {
                    slots.Add(() => child);
                }
                else if (i >= 0)
                {
                    members[i].Add(child);
                }
                else
                {
                    var list = new List<T> { child };
                    keys.Add(k);
                    members.Add(list);
                    slots.Add(() =>
                    {
                        T g = (T)createGroup.DynamicInvoke(forest, parent, list, k);
                        groups.Remove(g);
                        groups.Add(g, list);
                        return g;
                    });
                }
            }
            return slots.Select(s => s()).ToList();
        }
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter
{
    using SimpleInterpreter = BasicDataStructures.SimpleInterpreter.SimpleInterpreter;

    public static class AddCommands
    {
        /// <summary>Registers StringNTuple: &lt;StringNTuple Values="a,b"/&gt; gives the NTuple&lt;string&gt; (a, b).</summary>
        public static void AddBasicCommands(SimpleInterpreter sI)
        {
            var cmd = new DocumentedCommand("Tuple of strings");
            cmd.AddAttribute<string>("Values", "The strings, comma separated", null);
            cmd.CommandFunctor = node => NTuple<string>.Create(sI.GetStringAttribute(node, "Values", "").Split(','));
            sI.AddInterpreterFunctor("StringNTuple", cmd);
        }

        public static void AddBasicCommands<T>(SimpleInterpreter sI, Functor<string, string> name) { }
    }

    /// <summary>Base of GUI commands run by a view controller: the sender and menu come from the scope.</summary>
    public abstract class SimpleInterpreterGUICommandsBase<T>
    {
        private readonly SimpleInterpreter interpreter;
        public string DynamicEnv { get; private set; }

        protected SimpleInterpreterGUICommandsBase(string dynEnv, SimpleInterpreter sI)
        {
            DynamicEnv = dynEnv;
            interpreter = sI;
        }

        protected T GetSender(XmlNode node)
        {
            object sender = interpreter.VariableContents("sender");
            return sender is T ? (T)sender : default(T);
        }

        protected object GetMenu(XmlNode node) { return interpreter.VariableContents("menu"); }
    }
}

namespace TorneTec.Hbc.Data.Helpers.SimpleInterpreter
{
    using SimpleInterpreter = torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter.SimpleInterpreter;

    public static class Commands
    {
        /// <summary>How the kernel's commands find their Access.</summary>
        public static Functor<SimpleInterpreter, XmlNode, Access> DefaultAccessFunctor;
        public static void AddCommands(SimpleInterpreter sI) { }
        public static void AddCommands<T>(SimpleInterpreter sI, Functor<string, string> name) { }
        public static void AddCommands<T1, T2>(SimpleInterpreter sI, Functor<string, string> name) { }
    }
}

namespace TorneTec.Hbc.Data.GUIHelpers.SimpleInterpreter
{
    using SimpleInterpreter = torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter.SimpleInterpreter;

    public class SimpleInterpreterCommands<T>
    {
        public SimpleInterpreterCommands(SimpleInterpreter sI) { }
        public void AddCommands() { }
    }

    public static class Initialize
    {
        public static void Init(SimpleInterpreter sI) { }
    }
}
