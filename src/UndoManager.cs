/*
 * Records placements and deletions per user action so they can be undone and redone against a
 * Bastion. Each action must begin with NewCommand; Bastion pushes deleted elements into the open
 * command, and AddElement does the same for added ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class UndoManager {
    private class Command {
        public List<OrientedElement> added = new List<OrientedElement>();
        public List<OrientedElement> deleted = new List<OrientedElement>();
    }

    public UndoManager(Bastion bastion) {
        this.bastion = bastion;
    }

    private Stack<Command> undo = new Stack<Command>();
    private Stack<Command> redo = new Stack<Command>();
    private Bastion bastion;

    /// <summary>
    /// Opening a new command discards the redo history.
    /// </summary>
    public void NewCommand() {
        undo.Push(new Command());
        redo.Clear();
    }

    /// <summary>
    /// Ignored until NewCommand has been called at least once.
    /// </summary>
    public void AddElement(OrientedElement oelement) {
        if (undo.Count > 0) {
            undo.Peek().added.Add(oelement);
        }
    }

    public void DeleteElement(OrientedElement oelement) {
        if (undo.Count > 0) {
            undo.Peek().deleted.Add(oelement);
        }
    }

    public void Undo() {
        UndoRedo(undo, redo);
    }

    public void Redo() {
        UndoRedo(redo, undo);
    }

    /// <summary>
    /// Replays the top command in reverse and pushes its inverse onto the other stack: a command
    /// that added A deletes A and pushes one that deletes A, so Redo recreates it. Recreation may
    /// silently fail when the spot is now blocked.
    /// </summary>
    private void UndoRedo(Stack<Command> undo, Stack<Command> redo) {
        if (undo.Count > 0) {
            foreach (OrientedElement x in undo.Peek().added) {
                bastion.DeleteElement(x);
            }
            foreach (OrientedElement x in undo.Peek().deleted) {
                bastion.CreateElement(x);
            }
            Command last = undo.Pop();
            Command cmd = new Command();
            cmd.added = last.deleted;
            cmd.deleted = last.added;
            redo.Push(cmd);
        }
    }
}
