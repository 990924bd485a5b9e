using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SmartX.ZalriVio.Schema;

namespace SmartX.ZalriVio.Instructions
{
    public class AgentInstruction
    {
        /// <summary>
        /// Full name of the instruction's ActionHandler type, empty when it has none.
        /// </summary>
        public string HandlerType { get; set; }
    }

    /// <summary>
    /// The instructions repository: Instructions.txt beside the executable, a line "id TAB handler
    /// type" for each instruction; lines starting with # are comments.
    /// </summary>
    public class InstructionFactory
    {
        private readonly Dictionary<string, AgentInstruction> m_Instructions = new Dictionary<string, AgentInstruction>();

        public static InstructionFactory CreateFactory()
        {
            InstructionFactory factory = new InstructionFactory();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Instructions.txt");
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                string[] fields = line.Split('\t');
                factory.m_Instructions[fields[0].Trim()] = new AgentInstruction { HandlerType = fields.Length > 1 ? fields[1].Trim() : "" };
            }
            return factory;
        }

        public AgentInstruction QueryAgentInstruction(string id)
        {
            AgentInstruction instruction;
            return m_Instructions.TryGetValue(id, out instruction) ? instruction : null;
        }

        public ActionHandler GetActionHandler(string id)
        {
            AgentInstruction instruction = QueryAgentInstruction(id);
            if (instruction == null || instruction.HandlerType.Length == 0)
                return null;
            return (ActionHandler)Activator.CreateInstance(Type.GetType(instruction.HandlerType, true));
        }
    }

    public abstract class ActionHandler
    {
        public abstract void Start(string args);
    }

    /// <summary>
    /// Shows the action's arguments to the logged-on user.
    /// </summary>
    public class MessageActionHandler : ActionHandler
    {
        public override void Start(string args)
        {
            string[] arguments = ZalriVioSchemaFactory.SchemaBuilder.GetArguments(args);
            MessageBox.Show(string.Join(Environment.NewLine, arguments), "ZalriVio", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
