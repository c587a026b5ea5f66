// Stand-in for the CAD host's interop (SolidWorks), which can't be had here: only the types and
// members the add-in (001) uses. The host itself is not here; the plain application, document and
// component classes below take its part, and raise the events the add-in follows when told to.

namespace SolidWorks.Interop.swpublished
{
    /// <summary>What the host calls on an add-in when it loads and unloads it.</summary>
    public interface ISwAddin
    {
        bool ConnectToSW(object ThisSW, int Cookie);
        bool DisconnectFromSW();
    }
}

namespace SolidWorks.Interop.swconst
{
    public enum swComponentSuppressionState_e
    {
        swComponentFullyResolved,
        swComponentResolved
    }
}

namespace SolidWorks.Interop.sldworks
{
    public delegate int NotifyHandler();
    public delegate int DestroyNotifyHandler(int destroyType);
    public delegate int ComponentStateChangeNotify2Handler(object componentModel, string compName, short oldCompState, short newCompState);

    /// <summary>
    /// The host application: its active document, and the event it raises when another document
    /// becomes active (one it opens, or one the user switches to).
    /// </summary>
    public class SldWorks
    {
        public event NotifyHandler ActiveDocChangeNotify;

        public object ActiveDoc { get; private set; }

        public void Activate(ModelDoc2 document)
        {
            ActiveDoc = document;
            ActiveDocChangeNotify?.Invoke();
        }
    }

    /// <summary>A document open in the host.</summary>
    public interface ModelDoc2
    {
    }

    /// <summary>The events of an assembly document.</summary>
    public interface AssemblyDoc
    {
        event NotifyHandler UserSelectionPostNotify;
        event NotifyHandler NewSelectionNotify;
        event DestroyNotifyHandler DestroyNotify;
        event ComponentStateChangeNotify2Handler ComponentStateChangeNotify2;
    }

    /// <summary>A part or drawing.</summary>
    public class PartDocument : ModelDoc2
    {
    }

    /// <summary>An assembly; the Raise methods and Close do what the host does when these happen.</summary>
    public class AssemblyDocument : ModelDoc2, AssemblyDoc
    {
        public event NotifyHandler UserSelectionPostNotify;
        public event NotifyHandler NewSelectionNotify;
        public event DestroyNotifyHandler DestroyNotify;
        public event ComponentStateChangeNotify2Handler ComponentStateChangeNotify2;

        public void RaiseUserSelection()
        {
            NewSelectionNotify?.Invoke();
            UserSelectionPostNotify?.Invoke();
        }

        public void RaiseComponentStateChange(Component2 component, swconst.swComponentSuppressionState_e oldState, swconst.swComponentSuppressionState_e newState)
        {
            ComponentStateChangeNotify2?.Invoke(component.GetModelDoc(), component.Name, (short)oldState, (short)newState);
        }

        public void Close()
        {
            DestroyNotify?.Invoke(0);
        }
    }

    /// <summary>A component of an assembly; its document is null while it is not loaded.</summary>
    public class Component2
    {
        private readonly ModelDoc2 document;

        public Component2(string name, ModelDoc2 document)
        {
            Name = name;
            this.document = document;
        }

        public string Name { get; }

        public object GetModelDoc()
        {
            return document;
        }
    }
}
