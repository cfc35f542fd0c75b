// Stands in for the NuGet package Poz1.NFCForms (namespace Poz1.NFCForms.Abstract): INfcForms, NfcFormsTag,
// plus NfcDevice, the stand-in NFC reader of this machine: ReadTag(...) is a tag brought to the phone,
// and raises NewTag with the NdefMessage read from it.
using System;
using NdefLibrary.Ndef;

namespace Poz1.NFCForms.Abstract
{
    public class NfcFormsTag
    {
        public bool IsWriteable;
        public byte[] Id;
        public int MaxSize;
        public string[] TechList;
        public bool IsNdefSupported;
        public NdefMessage NdefMessage;
    }

    public interface INfcForms
    {
        event EventHandler<NfcFormsTag> NewTag;
        event EventHandler<NfcFormsTag> TagConnected;
        event EventHandler<NfcFormsTag> TagDisconnected;
        bool IsAvailable { get; }
        bool IsEnabled { get; }
        void WriteTag(NdefMessage message);
    }

    public class NfcDevice : INfcForms
    {
        public event EventHandler<NfcFormsTag> NewTag;
        public event EventHandler<NfcFormsTag> TagConnected;
        public event EventHandler<NfcFormsTag> TagDisconnected;

        /// <summary>
        /// Fixed here; the real ones report whether the phone has NFC and has it on.
        /// </summary>
        public bool IsAvailable => true;
        public bool IsEnabled => true;

        /// <summary>The tag currently held to the device (the last one read).</summary>
        public NfcFormsTag CurrentTag { get; private set; }

        /// <summary>A tag holding <paramref name="message"/> is read: raises TagConnected, then NewTag.</summary>
        public NfcFormsTag ReadTag(NdefMessage message, byte[] tagId = null)
        {
            var tag = new NfcFormsTag
            {
                Id = tagId ?? Guid.NewGuid().ToByteArray(),
                IsNdefSupported = true,
                IsWriteable = true,
                MaxSize = 8192,
                TechList = new[] { "android.nfc.tech.Ndef" },
                NdefMessage = message,
            };
            CurrentTag = tag;
            TagConnected?.Invoke(this, tag);
            NewTag?.Invoke(this, tag);
            return tag;
        }

        /// <summary>A tag whose NDEF area holds <paramref name="ndefBytes"/> is read (parsed with NdefMessage.FromByteArray).</summary>
        public NfcFormsTag ReadTag(byte[] ndefBytes, byte[] tagId = null) => ReadTag(NdefMessage.FromByteArray(ndefBytes), tagId);

        /// <summary>The tag is taken away from the device.</summary>
        public void RemoveTag()
        {
            var tag = CurrentTag;
            CurrentTag = null;
            if (tag != null) TagDisconnected?.Invoke(this, tag);
        }

        /// <summary>
        /// Unchecked IsWriteable and MaxSize; a real tag refuses read-only or oversize writes.
        /// </summary>
        public void WriteTag(NdefMessage message)
        {
            if (CurrentTag == null) throw new InvalidOperationException("No tag is connected.");
            CurrentTag.NdefMessage = message;
        }
    }
}
