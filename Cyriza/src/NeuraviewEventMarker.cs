/*
 * A bindable event marker shown on the timeline. Each setter raises `PropertyChanged` with the
 * property's own name, and only when the stored value actually changes. While `IsLocked` is set,
 * the timestamp and text setters ignore writes. The TTL string, file path, current flag and lock
 * flag stay writable. The marker owns a native event record, which disposal and finalization both
 * delete.
 */
using System;
using CyrizaDataTypes;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Windows.Media;
using NativeInterop;

/* The UI allows the user to lock or unlock the Event Marker for manipulation. 
 * Only events related to Event Markers should set fire within this class's property setters.  */
namespace Cyriza
{
    /// <summary>
    /// This class describes the aspects related to
    /// Neuraview Event Markers (both saved and current).
    /// </summary>
    public partial class NeuraviewEventMarker : INotifyPropertyChanged, System.IDisposable
    {
        private UInt64 mEventMarkerTimestamp;
        private Brush mEventMarkerBrush;
        private String mEventMarkerText;
        private UInt16 mEventMarkerTTL;
        private String mEventMarkerTTLString;
        private String mEventFilePath;
        private bool mIsLocked;
        private bool mIsCurrent;
        /// <summary>
        /// Owned native record: null until assigned, then deleted and cleared on either teardown
        /// path.
        /// </summary>
        private unsafe CyrizaDataTypes.EventRec* mOriginalEventRec;

        public virtual event PropertyChangedEventHandler PropertyChanged;

        public unsafe NeuraviewEventMarker()
        {
            mEventMarkerTimestamp = 0;
            // Every string field starts non-null, so the getters never return null before a
            // caller assigns one.
            mEventMarkerText = "Neuraview Event Marker";
            mEventMarkerTTLString = "";
            mEventFilePath = "";
            mIsLocked = false;
            mIsCurrent = false;
            mOriginalEventRec = null;
            // This goes through the `EventMarkerTTL` property instead of a field, so that setter's
            // logic also runs during construction.
            EventMarkerTTL = 0;
        }

        private void NeuraviewEventMarker_is_Disposing()
        {
            NeuraviewEventMarker_is_Finalizing();
        }

        private unsafe void NeuraviewEventMarker_is_Finalizing()
        {
            CyrizaDataTypes.EventRec* originalEventRec = mOriginalEventRec;
            if (originalEventRec != null)
            {
                NativeMethods.delete(originalEventRec);
                mOriginalEventRec = null;
            }
        }

        public UInt64 EventMarkerTimestamp
        {
            get
            {
                return mEventMarkerTimestamp;
            }
            set
            {
                // A locked marker silently drops new timestamps. An equal value raises no
                // notification.
                if (!mIsLocked && mEventMarkerTimestamp != value)
                {
                    mEventMarkerTimestamp = value;
                    OnPropertyChanged("EventMarkerTimestamp");
                }
            }
        }

        public Brush EventMarkerBrush
        {
            get
            {
                return mEventMarkerBrush;
            }
            set
            {
                // The comparison is by reference. Unlike the other setters, this one neither
                // checks `IsLocked` nor raises `PropertyChanged`.
                if (value != mEventMarkerBrush)
                {
                    mEventMarkerBrush = value;
                }
            }
        }

        public String EventMarkerText
        {
            get
            {
                return mEventMarkerText;
            }
            set
            {
                // `string.Equals` compares ordinally and case-sensitively, so a change of case
                // alone still notifies. Writes are ignored while the marker is locked.
                if (!mIsLocked && !String.Equals(mEventMarkerText, value))
                {
                    mEventMarkerText = value;
                    OnPropertyChanged("EventMarkerText");
                }
            }
        }

        public String EventMarkerTTLString
        {
            get
            {
                return mEventMarkerTTLString;
            }
            set
            {
                // Not gated by `IsLocked`, so this changes even on a locked marker.
                if (!String.Equals(mEventMarkerTTLString, value))
                {
                    mEventMarkerTTLString = value;
                    OnPropertyChanged("EventMarkerTTLString");
                }
            }
        }

        public String EventFilePath
        {
            get
            {
                return mEventFilePath;
            }
            set
            {
                if (!String.Equals(mEventFilePath, value))
                {
                    mEventFilePath = value;
                    OnPropertyChanged("EventFilePath");
                }
            }
        }

        public bool IsLocked
        {
            get
            {
                return mIsLocked;
            }
            set
            {
                // The lock flag itself is always writable, so a locked marker can be unlocked
                // through binding.
                if (mIsLocked != value)
                {
                    mIsLocked = value;
                    OnPropertyChanged("IsLocked");
                }
            }
        }

        public bool IsCurrent
        {
            get
            {
                return mIsCurrent;
            }
            set
            {
                if (mIsCurrent != value)
                {
                    mIsCurrent = value;
                    OnPropertyChanged("IsCurrent");
                }
            }
        }

        #region Helper Functions

        /// <summary>
        /// Always returns the same message, whatever the exception. Its signature matches WPF's
        /// `UpdateSourceExceptionFilterCallback`; used as a binding's exception filter, the
        /// returned string becomes the validation error content.
        /// </summary>
        public Object CustomExceptionCallback(Object bindingObject, System.Exception e)
        {
            // Set breakpoint to see if exceptions are caught during binding.
            return "Event Marker timestamp must be a positive number.";
        }



        private static UInt32 NumDigitsBinaryTTLString = 16;

        protected virtual void RaisePropertyChanged(Object sender, PropertyChangedEventArgs e) {
            // The handler is copied to a local before the null check, so a subscriber removed
            // between check and call can't cause a null invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) { handler.Invoke(sender, e); }
        }

        /// <summary>
        /// `name` must match the property name exactly, or bindings listening for that property
        /// won't refresh.
        /// </summary>
        public void OnPropertyChanged(System.String name)
        {
            RaisePropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion      

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches end up deleting the native event record, so it is freed whether the
            // marker is disposed or finalized.
            if (disposing)
            {
                NeuraviewEventMarker_is_Disposing();
            }
            else
            {
                NeuraviewEventMarker_is_Finalizing();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
