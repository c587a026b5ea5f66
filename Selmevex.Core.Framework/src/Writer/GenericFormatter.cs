/*
 * Base for formatters that build text from a nested sequence of calls. A session runs Start, then
 * balanced StartList/EndList and StartObject/EndObject pairs with properties and list items
 * between them, then End, which returns the text. Each public method checks or updates a stack of
 * FormatFrame entries, which record name, kind, list item count and first-item flags. It then
 * calls the matching On hook, where a subclass writes its own format. Start pushes an unnamed root
 * object, so properties can be added before any StartObject.
 */
namespace Selmevex.Core.Framework.Writer
{
    using System;
    using System.Collections.Generic;

    public abstract class GenericFormatter : IGenericFormatter
    {
        /// <summary>
        /// The root frame pushed by Start stays at the bottom until End pops it.
        /// </summary>
        protected readonly Stack<FormatFrame> stack = new Stack<FormatFrame>();

        public enum FrameType
        {
            List,
            Object,
            None
        }

        public abstract bool SupportsLists { get; }

        public abstract bool IncludeExtraInformation { get; }

        public abstract string TableHeaderName { get; }

        public abstract string TableValuePropertyName { get; }

        public abstract string XmlValuePropertyName { get; }

        /// <summary>
        /// Stack.Peek throws InvalidOperationException on an empty stack, so these two members work
        /// only between Start and End.
        /// </summary>
        protected FormatFrame CurrentStackFrame => this.stack.Peek();

        public FrameType CurrentStackFrameType => this.stack.Peek().Type;

        /// <summary>
        /// Finds the frame under the top one by popping the top and pushing it back. With fewer
        /// than two frames it returns null, and PreviousStackFrameType then falls back to None.
        /// </summary>
        protected FormatFrame PreviousStackFrame
        {
            get
            {
                if (this.stack.Count < 2)
                {
                    return null;
                }
                FormatFrame removed = this.stack.Pop();
                FormatFrame previous = this.stack.Peek();
                this.stack.Push(removed);
                return previous;
            }
        }

        protected FrameType PreviousStackFrameType =>
            this.PreviousStackFrame?.Type ?? FrameType.None;

        public void Start()
        {
            // Start requires an empty stack, so a formatter can start again only after End has
            // popped the root.
            if (this.stack.Count != 0)
            {
                throw new InvalidOperationException("Started formatting from an invalid state.");
            }

            this.stack.Push(new FormatFrame(null, FrameType.Object));

            this.OnStart();
        }

        public void StartList(string listName)
        {
            this.stack.Push(new FormatFrame(listName, GenericFormatter.FrameType.List));

            this.OnStartList(listName);
        }

        public void StartObject(string objectName, int? cadEntityId)
        {
            this.stack.Push(new FormatFrame(objectName, GenericFormatter.FrameType.Object));

            // This check runs after the push, so the previous frame is the enclosing one. For
            // example, StartList("a") followed by two StartObject and EndObject pairs leaves that
            // list's CurrentListCount at 2. StartList never bumps a count.
            if (this.PreviousStackFrameType == FrameType.List)
            {
                ++this.PreviousStackFrame.CurrentListCount;
            }

            this.OnStartObject(objectName, cadEntityId);
        }

        public void AddObjectProperty(string propertyName, object nativeValue, string textValue)
        {
            // Properties are allowed only while an object frame, including the root, is on top.
            if (this.CurrentStackFrameType != GenericFormatter.FrameType.Object)
            {
                throw new InvalidOperationException("Object properties can only be added to an object.");
            }

            this.OnAddObjectProperty(propertyName, nativeValue, textValue);
        }
        /// <summary>
        /// Adds a value without a name through the two-argument OnAddObjectProperty overload, under
        /// the same object-on-top rule.
        /// </summary>
        public void AddObjectValue(object nativeValue, string textValue)
        {
            if (this.CurrentStackFrameType != GenericFormatter.FrameType.Object)
            {
                throw new InvalidOperationException("Object properties can only be added to an object.");
            }

            this.OnAddObjectProperty(nativeValue, textValue);
        }
        public void AddBareListItem(object nativeValue, string textValue)
        {
            if (this.CurrentStackFrameType != FrameType.List)
            {
                throw new InvalidOperationException("List items can only be added to lists.");
            }

            this.OnAddBareListItem(nativeValue, textValue);
        }

        /// <summary>
        /// Unlike the abstract hooks, this hook is virtual and throws NotImplementedException, so
        /// AddBareListItem works only in subclasses that override it.
        /// </summary>
        protected virtual void OnAddBareListItem(object nativeValue, string textValue)
        {
            throw new NotImplementedException();
        }

        public void EndObject(string objectName)
        {
            // The hook runs before the frame is popped and checked, so it still sees this object's
            // frame on top. Its output is written even when the kind or name check then throws.
            this.OnEndObject(objectName);

            var frame = this.stack.Pop();
            if (frame.Type != FrameType.Object)
            {
                throw new InvalidOperationException("EndObject can't be called if StartObject was not called.");
            }
            if (frame.Name != objectName)
            {
                throw new InvalidOperationException("EndObject: mismatched object names '" + objectName + "' and '" +
                                                    frame.Name + "'");
            }
        }

        public void EndList(string listName)
        {
            // As in EndObject, the hook runs while the list's frame is still on top, before the
            // checks.
            this.OnEndList(listName);

            var frame = this.stack.Pop();
            if (frame.Type != FrameType.List)
            {
                throw new InvalidOperationException("EndList can't be called if StartList was not called.");
            }
            if (frame.Name != listName)
            {
                throw new InvalidOperationException("EndList: mismatched list names '" + listName + "' and '" +
                                                    frame.Name + "'");
            }
        }

        public string End()
        {
            // OnEnd builds the result while the root is still on the stack. The pop then throws
            // only when the top frame is not an object and other frames remain; a balanced session
            // pops the root object and leaves the stack empty.
            var result = this.OnEnd();

            if (this.stack.Pop().Type != FrameType.Object && this.stack.Count != 0)
            {
                throw new InvalidOperationException("Invalid end state.");
            }

            return result;
        }

        protected abstract void OnStart();

        protected abstract void OnStartList(string listName);

        protected abstract void OnStartObject(string objectName, int? cadEntityId);

        protected abstract void OnAddObjectProperty(string propertyName, object nativeValue, string textValue);

        protected abstract void OnAddObjectProperty(object nativeValue, string textValue);

        protected abstract void OnEndObject(string objectName);

        protected abstract void OnEndList(string listName);

        protected abstract string OnEnd();

        /// <summary>
        /// This public member is abstract and touches no frame, so no stack checks apply to it.
        /// </summary>
        public abstract void WriteNestedArray(string[] collection, bool isLastNestedArray);

        /// <summary>
        /// One nesting level. Name and Type are fixed. CurrentListCount starts at zero and both
        /// first-item flags start true. Of these three, the base class updates only
        /// CurrentListCount.
        /// </summary>
        protected class FormatFrame
        {
            public FormatFrame(string name, FrameType type)
            {
                this.Name = name;
                this.Type = type;
            }

            public string Name { get; }

            public FrameType Type { get; }

            public int CurrentListCount { get; set; }

            public bool FirstObjectProperty { get; set; } = true;

            public bool FirstListItem { get; set; } = true;
        }
    }
}
