/*
 * Names one of five kinds of context and holds a reference slot per kind; only the kind is set at
 * construction.
 */
using UnityEngine;
using QuestSystem;

public class GameContext
{
    public enum ContextType
    {
        Global,
        Quest,
        Task,
        Dialog,
        Prop
    }
    
    public ContextType type;
    public Quest quest;
    public QuestTask task;
    public ExeQ.ExecutionGraph dialog;
    public Prop prop;

    public GameContext(ContextType type)
    {
        this.type = type;
    }
}
