// Stand-in for Fungus, a small working replacement: a Flowchart holds named blocks of commands and
// named variables; executing a block logs its name and runs its commands in order, each going on
// to the next when it calls Continue. Localization keeps the active language.
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    public class CommandInfoAttribute : System.Attribute
    {
        public CommandInfoAttribute(string category, string commandName, string helpText, int priority = 0) { }
    }

    public abstract class Command : MonoBehaviour
    {
        internal System.Action next;
        public virtual void OnEnter() => Continue();
        public void Continue() => next?.Invoke();
        public virtual Color GetButtonColor() => Color.white;
        public virtual string GetSummary() => "";
    }

    public class Variable { }

    public class BooleanVariable : Variable
    {
        public bool Value { get; set; }
    }

    public class Flowchart : MonoBehaviour
    {
        /// <summary>Filled by the host, as the Flowchart's editor would.</summary>
        public readonly Dictionary<string, List<Command>> blocks = new();
        public readonly Dictionary<string, Variable> variables = new();

        public bool HasBlock(string blockName) => blockName != null && blocks.ContainsKey(blockName);

        public bool ExecuteBlock(string blockName)
        {
            if (!HasBlock(blockName)) return false;
            Debug.Log("Fungus block: " + blockName);
            Run(blocks[blockName], 0);
            return true;
        }

        private static void Run(List<Command> commands, int index)
        {
            if (index >= commands.Count) return;
            commands[index].next = () => Run(commands, index + 1);
            commands[index].OnEnter();
        }

        public Variable GetVariable(string key) => variables.GetValueOrDefault(key ?? "");
    }

    public class Localization : MonoBehaviour
    {
        public string activeLanguage { get; private set; }
        public void SetActiveLanguage(string languageCode, bool forceUpdateSceneText = false) => activeLanguage = languageCode;
    }
}
