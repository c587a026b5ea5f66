using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System;
using System.IO.IsolatedStorage;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Saves/Loads all state variables using classic .NET serialization into Isolated Storage.
    /// </summary>
    public sealed class TreeStateManager : ITreeStateManager, IDisposable
    {
        #region [Static Fields]
        // This line is used for thread safety.
        private static object syncRoot = new object();

        // Read/Write lock for serialization of the UI state prevents reading until after the write op completes.
        private static bool _saveState = true;
        private static object readWriteLock = new object();
        #endregion

        #region [UI State]
        /// <summary>
        /// The payload is written through ISerializable, so only the ViewStates dictionary is
        /// stored.
        /// </summary>
        [Serializable()]
        private class UIState : ISerializable
        {
            private Dictionary<string, object> _viewStates;

            public UIState()
            {
            }

            /// <summary>
            /// Always returns a valid dictionary.
            /// </summary>
            public Dictionary<string, object> ViewStates
            {
                get
                {
                    return _viewStates ?? (_viewStates = new Dictionary<string, object>());
                }
                set
                {
                    _viewStates = value;
                }
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // Writes the raw field, which may be null; ViewStates lazily recreates it after
                // loading.
                info.AddValue("ViewStates", _viewStates);
            }

            public UIState(SerializationInfo info, StreamingContext context)
            {
                _viewStates = (Dictionary<string, object>)info.GetValue("ViewStates", typeof(Dictionary<string, object>));
            }
        }
        #endregion

        #region [Singleton Fields]
        private static volatile UIState _currentState  = null;

        /// <summary>
        /// volatile together with the lock gives double-checked lazy creation of one instance.
        /// </summary>
        private static volatile TreeStateManager instance = null;

        public static TreeStateManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new TreeStateManager();
                        }
                    }
                }

                return instance;
            }
        }

        public static bool IsInitialized
        {
            get
            {
                return instance != null;
            }
        }

        #endregion

        #region [Singleton Implementation]

        /// <summary>
        /// Initializes a new instance of the 'TreeStateManager' class
        /// and loads the saved state from Isolated Storage.
        /// </summary>
        private TreeStateManager()
        {
            // In design tools nothing is loaded; CurrentState still loads lazily if it is touched
            // later.
            if (ViewModelBase.IsInDesignTool) return;

            this.Initialize();
        }

        private void Initialize()
        {
            // This populates the _currentState member either from Isolated Storage or truly defaulted.
            _currentState = ReadObjectFromIsoStorage();
        }

        private static UIState CurrentState
        {
            get
            {
                if (_currentState == null)
                {
                    lock (syncRoot)
                    {
                        if (_currentState == null)
                        {
                            _currentState = ReadObjectFromIsoStorage();
                        }
                    }
                }

                return _currentState;
            }
        }

        #endregion

        #region [Public Interface]

        /// <summary>
        /// Always returns a valid volatile dictionary that can be written to without saving.
        /// </summary>
        private Dictionary<string, object> GetOrCreateCurrentViewAttributes()
        {
            return CurrentState.ViewStates;
        }

        /// <summary>
        /// Adds an attribute combination to the tracked tree view.  Replaces the current value if it exists.
        /// </summary>
        public void AddViewAttribute(string attributeKey, object attributeValue)
        {
            // Null keys are ignored and an existing key is overwritten.
            if (attributeKey == null) return;

            Dictionary<string, object> sd = this.GetOrCreateCurrentViewAttributes();
            if (sd.ContainsKey(attributeKey))
            {
                sd[attributeKey] = attributeValue;
            }
            else
            {
                sd.Add(attributeKey, attributeValue);
            }
        }

        /// <summary>
        /// Gets the current value of the attribute key passed.  Null if it does not exist.
        /// </summary>
        public object GetViewAttribute(string attributeKey)
        {
            if (attributeKey == null) return null;

            Dictionary<string, object> sd = this.GetOrCreateCurrentViewAttributes();
            if (sd.ContainsKey(attributeKey))
            {
                return sd[attributeKey];
            }

            return null;
        }

        /// <summary>
        /// Removes an attribute with the given key.
        /// </summary>
        public void RemoveViewAttribute(string attributeKey)
        {
            // Unlike add and get, an empty key is also skipped here.
            if (!string.IsNullOrEmpty(attributeKey))
            {
                Dictionary<string, object> sd = this.GetOrCreateCurrentViewAttributes();
                sd.Remove(attributeKey);
            }
        }
        #endregion

        #region [Write Op]
        /// <summary>
        /// Writes the serialized UI State down into Isolated Storage.
        /// </summary>
        private bool SaveObjectToIsoStorage()
        {
            string fileName = "Zaltaren.Controls.WPFTreeListView.dat";

            lock (readWriteLock)
            {
                // Storage is per user and domain, so each user gets their own settings.
                using (IsolatedStorageFile storeForApplication = IsolatedStorageFile.GetUserStoreForDomain())
                {
                    using (IsolatedStorageFileStream objectStream = new IsolatedStorageFileStream(fileName, FileMode.Create, storeForApplication))
                    {
                        DataContractSerializer obj = new DataContractSerializer(new UIState().GetType());
                        BinaryFormatter bf = new BinaryFormatter();
                        // Keys starting with "volatile_" are removed before writing, so they last
                        // only for the session and are deleted from memory too.
                        this.ClearVolatileData();

                        bf.Serialize(objectStream, CurrentState);
                        objectStream.Close();
                    }
                }
            }

            return true;
        }

        private void ClearVolatileData()
        {
            var volatileKeys = CurrentState.ViewStates.Keys.Where(k => k.StartsWith("volatile_")).ToList();
            foreach (var key in volatileKeys)
            {
                CurrentState.ViewStates.Remove(key);
            }
        }
        #endregion

        #region [Read Op]
        /// <summary>
        /// Creates a UI state object from the serialized version stored in Isolated Storage.
        /// </summary>
        private static UIState ReadObjectFromIsoStorage()
        {
            string fileName = "Zaltaren.Controls.WPFTreeListView.dat";

            // We want to wipe the UI saved state when special arguments are passed.
            bool resetUIState = Environment.GetCommandLineArgs().Any(
                arg => string.Compare(arg, "/r", true) == 0 ||
                       string.Compare(arg, "-r", true) == 0);

            lock (readWriteLock)
            {
                using (IsolatedStorageFile storeForApplication = IsolatedStorageFile.GetUserStoreForDomain())
                {
                    if (resetUIState && storeForApplication.FileExists(fileName))
                    {
                        storeForApplication.DeleteFile(fileName);
                    }

                    if (!storeForApplication.FileExists(fileName))
                    {
                        return new UIState();
                    }

                    try
                    {
                        using (IsolatedStorageFileStream objectStream = new IsolatedStorageFileStream(fileName,
                            FileMode.Open, FileAccess.Read, storeForApplication))
                        {
                            DataContractSerializer obj = new DataContractSerializer(new UIState().GetType());
                            BinaryFormatter bf = new BinaryFormatter(); 

                            // Sometimes the file exists, but the data is empty, protects against an exception being thrown.
                            if (objectStream.Length <= 0)
                            {
                                return new UIState();
                            }

                            object data = bf.Deserialize(objectStream);

                            // Requires the exact UIState type, not a derived one, or the catch
                            // below resets the state.
                            if (data.GetType() != new UIState().GetType())
                            {
                                throw new IsolatedStorageException("serialized UI state object type does not match the required object type");
                            }

                            objectStream.Close();
                            return (data as UIState);
                        }
                    }
                    catch
                    {
                        // delete the UIState file to prevent future critical errors. 
                        storeForApplication.DeleteFile(fileName);
                        return new UIState();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the data file from isolated storage.  
        /// </summary>
        private void RemoveFileFromIsoStorage()
        {
            string fileName = "Zaltaren.Controls.WPFTreeListView.dat";

            lock (readWriteLock)
            {
                using (IsolatedStorageFile storeForApplication = IsolatedStorageFile.GetUserStoreForDomain())
                {
                    if (storeForApplication.FileExists(fileName))
                    {
                        storeForApplication.DeleteFile(fileName);
                    }
                }
            }
        }
        #endregion

        #region [Implementation of ITreeStateManager]

        /// <summary>
        /// Clears all settings in the state manager.
        /// </summary>
        public void ClearSettings()
        {
            // Remove all settings
            this.RemoveFileFromIsoStorage();
            CurrentState.ViewStates.Clear();

            // Write the default settings to file.
            this.SaveObjectToIsoStorage();
        }

        /// <summary>
        /// Writes the state down if saving is enabled.
        /// </summary>
        public void SaveSettings()
        {
            // _saveState is never changed here, so it always writes.
            if (_saveState)
            {
                this.SaveObjectToIsoStorage();
            }
        }
        #endregion

        #region [IDisposable]
        public void Dispose()
        {
            // Disposal saves, so state is written once more on shutdown.
            this.SaveSettings();
        }
        #endregion

    }
}
