/*
 * Wraps the WPF clipboard so objects can be stored and fetched under a data format named by their
 * type's full name. SetDataObject writes that format, and GetDataObject and IsPasteAvailable look
 * up the same name. A value is therefore found only when it is read back with the same type T it
 * was stored with.
 */
using System;
using System.Windows;
using BelsaBex.Ots.Services;

namespace IxviVelStudio2.Services
{
    public class ClipboardService : IClipboardService
    {
        public void SetText(string text)
        {
            System.Windows.Clipboard.SetText(text);
        }

        public void SetDataObject<T>(T data) where T : class
        {
            if (data == null)
            {
                throw new ArgumentNullException();
            }

            DataObject dataObject = new DataObject();
            dataObject.SetData(typeof(T).FullName, data);
            // Passing true keeps the data on the clipboard after the application exits.
            System.Windows.Clipboard.SetDataObject(dataObject, true);
        }

        public T? GetDataObject<T>() where T : class
        {
            IDataObject? dataObject = System.Windows.Clipboard.GetDataObject();
            if (dataObject is null)
            {
                return null;
            }

            var dataFormat = DataFormats.GetDataFormat(typeof(T).FullName);

            if (dataObject.GetDataPresent(dataFormat.Name))
            {
                // The as cast gives null instead of throwing when the stored object is not a T.
                return (dataObject.GetData(dataFormat.Name) as T);
            }

            return null;
        }

        public bool IsPasteAvailable<T>() where T : class
        {
            IDataObject? dataObject = System.Windows.Clipboard.GetDataObject();
            var dataFormat = DataFormats.GetDataFormat(typeof(T).FullName);
            return dataObject is null ? false : dataObject.GetDataPresent(dataFormat.Name);
        }
    }
}
