/*
 * Exercises WPG.Data's Property and MultiProperty on Box objects. PropertyOf wraps one named
 * property descriptor of an object in a Property, and writes go through Value and are checked on
 * the object. Each change is observed through ValueChanged together with its old value.
 * MultiProperty is built over several such Property objects and keeps per-object old values in
 * GetChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WPG.Data;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>The property grid's data side (WPG.Data in Calrerix.Controls.Design) on plain objects.</summary>
    public class PropertyGridDataTests
    {
        /// <summary>
        /// A test object: Width raises PropertyChanged on every set, even when the value is
        /// unchanged, while Title raises nothing.
        /// </summary>
        public class Box : INotifyPropertyChanged
        {
            private int _width;

            public int Width
            {
                get { return _width; }
                set
                {
                    _width = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Width"));
                }
            }

            public string Title { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        private static Property PropertyOf(object instance, string name)
        {
            // TypeDescriptor supplies the descriptor by name, so name must be a public property of
            // the instance.
            return new Property(instance, TypeDescriptor.GetProperties(instance)[name]);
        }

        [Fact]
        public void EditingAValueWritesTheObjectAndTellsTheOldValue()
        {
            var box = new Box { Width = 10 };
            var width = PropertyOf(box, "Width");
            var seen = new List<ValueChangedEventArgs>();
            width.ValueChanged += (s, e) => seen.Add(e);

            // the default editor gives text: it is converted to the property's type
            width.Value = "42";

            // Box raises PropertyChanged during this write too, yet exactly one ValueChanged is
            // seen, so the write and the object's own notice are reported once together.
            Assert.Equal(42, box.Width);
            Assert.Equal(42, width.Value);
            var change = Assert.Single(seen);
            Assert.Same(width, change.Property);
            Assert.Equal(10, change.OldValue);
        }

        [Fact]
        public void WritingTheSameValueChangesNothing()
        {
            var box = new Box { Width = 7 };
            var width = PropertyOf(box, "Width");
            int raised = 0;
            width.ValueChanged += (s, e) => raised++;

            // "7" converts to the current 7, so no ValueChanged may be raised.
            width.Value = "7";

            Assert.Equal(0, raised);
        }

        [Fact]
        public void ABadTextFailsInsideSetValueAndLeavesTheValue()
        {
            var box = new Box { Width = 5 };
            var width = PropertyOf(box, "Width");
            int raised = 0;
            width.ValueChanged += (s, e) => raised++;

            var ex = Assert.ThrowsAny<Exception>(() => width.Value = "wide");

            // the studio shows such failures in the property view by this frame of the stack
            Assert.Contains("WPG.Data.Property.set_Value", ex.ToString());
            // After the failed conversion the object keeps its value and no change is reported.
            Assert.Equal(5, box.Width);
            Assert.Equal(0, raised);
        }

        [Fact]
        public void AChangeMadeOnTheObjectIsReportedWithTheOldValue()
        {
            var box = new Box { Width = 3 };
            var width = PropertyOf(box, "Width");
            var seen = new List<ValueChangedEventArgs>();
            width.ValueChanged += (s, e) => seen.Add(e);

            // PropertyChangedEventArgs carries no old value, so the 3 reported here has to come
            // from a value Property held before the object changed.
            box.Width = 8;

            Assert.Equal(3, Assert.Single(seen).OldValue);
        }

        [Fact]
        public void MultiPropertyWritesEveryObjectAndKeepsTheirOldValues()
        {
            var a = new Box { Width = 1 };
            var b = new Box { Width = 2 };
            var multi = new MultiProperty(new[] { PropertyOf(a, "Width"), PropertyOf(b, "Width") });
            var seen = new List<ValueChangedEventArgs>();
            multi.ValueChanged += (s, e) => seen.Add(e);

            // different values show as none
            Assert.Null(multi.Value);

            // One write sets both objects; GetChanges lists each instance with its own old value,
            // 1 and 2, in the order given, while the single event on the multi property has a null
            // OldValue because the old values differed.
            multi.Value = "5";

            Assert.Equal(5, a.Width);
            Assert.Equal(5, b.Width);
            Assert.Equal(5, multi.Value);
            var changes = multi.GetChanges();
            Assert.Equal(new object[] { a, b }, changes.Select(c => c.Instance));
            Assert.Equal(new object[] { 1, 2 }, changes.Select(c => c.OldValue));
            var change = Assert.Single(seen);
            Assert.Same(multi, change.Property);
            Assert.Null(change.OldValue);
        }

        [Fact]
        public void MultiPropertyChangesOnlyTheObjectsThatDiffer()
        {
            var a = new Box { Title = "x" };
            var b = new Box { Title = "y" };
            var multi = new MultiProperty(new[] { PropertyOf(a, "Title"), PropertyOf(b, "Title") });

            // Only a's Title differs from y, so GetChanges holds one entry; Title raises no
            // notice, so this also shows the write works without one.
            multi.Value = "y";

            var change = Assert.Single(multi.GetChanges());
            Assert.Same(a, change.Instance);
            Assert.Equal("x", change.OldValue);
            Assert.Equal("y", a.Title);
        }
    }
}
