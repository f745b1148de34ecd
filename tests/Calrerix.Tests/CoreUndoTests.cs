/*
 * Tests UndoRedoEngine through a small Doc. Its handlers copy the first data value into Value and
 * the data's IsModified flag into IsModified, and log each call as the handler kind plus the
 * value. Each test records steps with Engine.Do, walks the stack with Undo and Redo, and checks
 * the value, the log, CanUndo and CanRedo. It also checks the modified flag against the last
 * RegisterSave. Actions carry separate do, undo and redo handler and data pairs, and a null redo
 * pair falls back to the do pair.
 */
using System;
using System.Collections.Generic;
using Calrerix.Studio.Core.UndoRedo;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>Undo/redo engine (004 UndoRedo): do, undo, redo and the saved state the handlers report as IsModified.</summary>
    public class CoreUndoTests
    {
        /// <summary>A document holding one number; each step sets it, and the handlers log what they did.</summary>
        private class Doc
        {
            public int Value;
            public bool IsModified;
            public readonly List<string> Log = new List<string>();
            /// <summary>
            /// Each Doc owns its engine, so every test starts from an empty stack, which counts as
            /// saved.
            /// </summary>
            public readonly UndoRedoEngine Engine = new UndoRedoEngine();

            private void Apply(string what, UndoRedoData data)
            {
                // data[0] holds the value to set. IsModified is never set by the test's own data,
                // so its value shows what the engine reports about the saved state.
                Value = (int)data[0];
                IsModified = data.IsModified;
                Log.Add(what + Value);
            }

            /// <summary>Registers "set to newValue" with separate do, undo and redo handlers.</summary>
            public void Set(int newValue)
            {
                // The undo data captures Value when the step is registered, so undoing returns to
                // the number held before this call; the do handler runs at once, as the first
                // test's log shows.
                Engine.Do(new UndoRedoAction("set " + newValue,
                    d => Apply("do", d), new UndoRedoData(newValue),
                    d => Apply("undo", d), new UndoRedoData(Value),
                    d => Apply("redo", d), new UndoRedoData(newValue)));
            }

            /// <summary>Registers a change the caller made already: no do handler, redo falls back to it.</summary>
            public void SetApplied(int newValue, int oldValue)
            {
                // With a null do handler, Do only records the step. The do data still serves redo,
                // because the redo pair is null too.
                Engine.Do(new UndoRedoAction("applied " + newValue,
                    null, new UndoRedoData(newValue),
                    d => Apply("undo", d), new UndoRedoData(oldValue),
                    null, null));
            }
        }

        [Fact]
        public void DoUndoRedo_RunTheHandlersInOrder()
        {
            var doc = new Doc();
            Assert.False(doc.Engine.CanUndo);
            Assert.False(doc.Engine.CanRedo);

            doc.Set(1);
            doc.Set(2);
            Assert.True(doc.Engine.CanUndo);
            Assert.False(doc.Engine.CanRedo);

            doc.Engine.Undo();
            Assert.Equal(1, doc.Value);
            Assert.True(doc.Engine.CanRedo);
            doc.Engine.Undo();
            Assert.Equal(0, doc.Value);
            Assert.False(doc.Engine.CanUndo);

            doc.Engine.Redo();
            doc.Engine.Redo();
            Assert.Equal(2, doc.Value);
            Assert.False(doc.Engine.CanRedo);

            // Undoing set 2 restores 1, and undoing set 1 restores 0, the Value held before the
            // first call.
            Assert.Equal(new[] { "do1", "do2", "undo1", "undo0", "redo1", "redo2" }, doc.Log);
        }

        [Fact]
        public void Do_AfterUndo_DropsTheRedoTail()
        {
            var doc = new Doc();
            doc.Set(1);
            doc.Set(2);
            doc.Engine.Undo();

            // A new step after an undo discards set 2, so the next redo replays set 3 instead.
            doc.Set(3);

            Assert.False(doc.Engine.CanRedo);
            doc.Engine.Undo();
            Assert.Equal(1, doc.Value);
            doc.Engine.Redo();
            Assert.Equal(3, doc.Value);
        }

        [Fact]
        public void Action_WithoutDoHandler_IsNotRunOnDo_AndRedoesWithTheDoData()
        {
            var doc = new Doc();
            doc.Value = 5;      // the caller applied the change
            doc.SetApplied(5, 0);
            Assert.Empty(doc.Log);

            doc.Engine.Undo();
            Assert.Equal(0, doc.Value);

            // no redo handler: the do pair is used - here it is null, so redo only moves the stack
            doc.Engine.Redo();
            Assert.Equal(0, doc.Value);
            Assert.False(doc.Engine.CanRedo);
            Assert.True(doc.Engine.CanUndo);
        }

        [Fact]
        public void Redo_WithoutRedoHandler_UsesTheDoHandler()
        {
            var values = new List<object>();
            var engine = new UndoRedoEngine();
            // Only do and undo handlers are given, so redo runs the do handler with the do data
            // and logs do a second time.
            engine.Do(new UndoRedoAction("x", d => values.Add(d[0]), new UndoRedoData("do"), d => values.Add(d[0]), new UndoRedoData("undo"), null, null));

            engine.Undo();
            engine.Redo();

            Assert.Equal(new object[] { "do", "undo", "do" }, values);
        }

        [Fact]
        public void SavedState_IsReportedThroughIsModified()
        {
            var doc = new Doc();
            doc.Set(1);
            Assert.True(doc.IsModified);

            doc.Engine.RegisterSave();      // saved with value 1
            doc.Set(2);
            Assert.True(doc.IsModified);

            doc.Engine.Undo();              // back at the saved state
            Assert.False(doc.IsModified);
            doc.Engine.Undo();              // before the saved state
            Assert.True(doc.IsModified);
            doc.Engine.Redo();
            Assert.False(doc.IsModified);
            doc.Engine.Redo();
            Assert.True(doc.IsModified);
        }

        [Fact]
        public void SavedState_FreshEngineCountsAsSaved()
        {
            var doc = new Doc();
            doc.Set(1);
            // Undoing the only step returns to the position the new engine started at, which
            // counts as saved without any RegisterSave.
            doc.Engine.Undo();
            Assert.False(doc.IsModified);
        }

        [Fact]
        public void SavedState_DroppedWithTheRedoTail_IsNeverReachedAgain()
        {
            var doc = new Doc();
            doc.Set(1);
            doc.Set(2);
            doc.Engine.RegisterSave();      // saved at 2
            doc.Engine.Undo();
            doc.Set(3);                     // replaces the saved step
            Assert.True(doc.IsModified);

            // The saved position was on the discarded step, so no position reached by undo or redo
            // now reports unmodified.
            doc.Engine.Undo();
            Assert.True(doc.IsModified);
            doc.Engine.Undo();
            Assert.True(doc.IsModified);
            doc.Engine.Redo();
            doc.Engine.Redo();
            Assert.True(doc.IsModified);
        }

        [Fact]
        public void UndoRedo_WithNothingToDo_DoNothing()
        {
            var doc = new Doc();
            doc.Engine.Undo();
            doc.Engine.Redo();
            doc.Set(1);
            doc.Engine.Redo();

            // Undo and Redo on an empty stack, and Redo with nothing undone, run no handler, so
            // only the do of set 1 is logged.
            Assert.Equal(new[] { "do1" }, doc.Log);
        }

        [Fact]
        public void Do_HandlerThrows_ActionIsNotRecorded()
        {
            var engine = new UndoRedoEngine();
            // The do handler runs inside Do and its exception reaches the caller; the step is not
            // pushed, so CanUndo stays false.
            Assert.Throws<InvalidOperationException>(() =>
                engine.Do(new UndoRedoAction("bad", d => { throw new InvalidOperationException(); }, null, d => { }, null, null, null)));

            Assert.False(engine.CanUndo);
            // A null action is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => engine.Do(null));
        }

        [Fact]
        public void PropertyChangeEx_FromChangeEx_TakesTheCurrentValue()
        {
            var builder = new UriBuilder("http", "old");
            var change = new PropertyChangeEx("Host", builder, "old");
            builder.Host = "new";

            // FromChangeEx reads the instance's current Host as its OldValue, giving the state to
            // restore on redo, while the source change still holds old.
            var redo = PropertyChangeEx.FromChangeEx(change);

            Assert.Equal("Host", redo.PropertyName);
            Assert.Same(builder, redo.Instance);
            Assert.Equal("new", redo.OldValue);
            Assert.Equal("old", change.OldValue);
        }
    }
}
