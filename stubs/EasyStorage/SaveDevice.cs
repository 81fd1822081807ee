// Stand-in for the EasyStorage library and the console's storage device: containers are
// folders of files under EasyStorageSettings.RootFolder. The device shows no selector; it
// reports itself selected on its next Update. Saves and loads, the "async" ones too,
// complete before they return.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public enum Language
    {
        English
    }

    public delegate void FileAction(Stream stream);

    public static class EasyStorageSettings
    {
        /// <summary>
        /// Where the containers are kept; tests point it at a folder of their own.
        /// </summary>
        public static string RootFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AvatarFind");

        /// <summary>
        /// The stand-in shows no messages, so it needs no languages.
        /// </summary>
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }

    public enum SaveDeviceEventResponse
    {
        Nothing,
        Prompt,
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public class SaveDevicePromptEventArgs : EventArgs
    {
        public bool ShowDeviceSelector { get; set; }
    }

    public interface IAsyncSaveDevice
    {
        void SaveAsync(string containerName, string fileName, FileAction saveAction);
        void LoadAsync(string containerName, string fileName, FileAction loadAction);
    }

    public abstract class SaveDevice : GameComponent, IAsyncSaveDevice
    {
        bool promptPending;

        protected SaveDevice()
            : base(null)
        {
        }

        public event EventHandler DeviceSelected;
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
        public event EventHandler<SaveDevicePromptEventArgs> DeviceReselectPromptClosed;

        public bool IsReady { get; private set; }

        public void PromptForDevice()
        {
            promptPending = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (promptPending)
            {
                promptPending = false;
                IsReady = true;
                if (DeviceSelected != null)
                    DeviceSelected(this, EventArgs.Empty);
            }
            base.Update(gameTime);
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(PathOf(containerName, fileName));
        }

        public void Save(string containerName, string fileName, FileAction saveAction)
        {
            Directory.CreateDirectory(Path.Combine(EasyStorageSettings.RootFolder, containerName));
            using (Stream stream = File.Create(PathOf(containerName, fileName)))
                saveAction(stream);
        }

        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (Stream stream = File.OpenRead(PathOf(containerName, fileName)))
                loadAction(stream);
        }

        public void SaveAsync(string containerName, string fileName, FileAction saveAction)
        {
            Save(containerName, fileName, saveAction);
        }

        public void LoadAsync(string containerName, string fileName, FileAction loadAction)
        {
            Load(containerName, fileName, loadAction);
        }

        static string PathOf(string containerName, string fileName)
        {
            return Path.Combine(EasyStorageSettings.RootFolder, containerName, fileName);
        }
    }

    /// <summary>
    /// The one device all players share.
    /// </summary>
    public class SharedSaveDevice : SaveDevice
    {
    }
}
