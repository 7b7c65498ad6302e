/*
 * Holds a shared snapshot of CNRS state for the landside (ls) and seaside (ss) landing pads. The
 * snapshot covers check and recording status bytes, recognized container numbers with their folder
 * paths, and container heights. Each Set and Reset method writes its group of fields under one
 * lock, and DeepCopy clones under the same lock, so a copy never holds a half-written group.
 * Landing pad id "1" selects the seaside fields and "2" the landside fields.
 */
using System;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    public class CnrsStatus
    {
        /// <summary>
        /// Guards each group of writes and DeepCopy. The plain property getters and setters read
        /// and write without it.
        /// </summary>
        readonly object m_Locker = new object();

        /// <summary>
        /// Status bytes start at 255, and strings start empty until a status or result is stored.
        /// </summary>
        public byte Cnrs_check_status_ls { get; set; } = 255;
        public byte Cdrs_recording_status_ls { get; set; } = 255;
        public byte Door_direction_check_status_ls { get; set; } = 255;
        public byte Door_open_check_status_ls { get; set; } = 255;

        public byte Cnrs_check_status_ss { get; set; } = 255;
        public byte Cdrs_recording_status_ss { get; set; } = 255;
        public byte Door_direction_check_status_ss { get; set; } = 255;
        public byte Door_open_check_status_ss { get; set; } = 255;

        public string Cntr_n_ls_left { get; set; } = string.Empty;
        public string Cdrs_folder_path_ls_left { get; set; } = string.Empty;
        public string Cntr_n_ls_right { get; set; } = string.Empty;
        public string Cdrs_folder_path_ls_right { get; set; } = string.Empty;
        public string Cntr_n_ss_left { get; set; } = string.Empty;
        public string Cdrs_folder_path_ss_left { get; set; } = string.Empty;
        public string Cntr_n_ss_right { get; set; } = string.Empty;
        public string Cdrs_folder_path_ss_right { get; set; } = string.Empty;

        public string Cntr_height_ls { get; set; } = string.Empty;
        public string Cntr_height_ss { get; set; } = string.Empty;

        public CnrsStatus() { }

        /// <summary>
        /// Maps pad "1" to the seaside height and "2" to the landside height. The comparison is
        /// ordinal, so " 1" or null returns an empty string.
        /// </summary>
        public string GetCntrHeight(string landing_pad_id)
        {
            if (string.Equals(landing_pad_id, "1", StringComparison.Ordinal))
            {
                return Cntr_height_ss;
            }
            else if (string.Equals(landing_pad_id, "2", StringComparison.Ordinal))
            {
                return Cntr_height_ls;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Written under the lock, so a concurrent DeepCopy sees both heights updated or neither.
        /// </summary>
        public void SetCntrHeight(ushort lsHeight, ushort ssHeight)
        {
            lock (m_Locker)
            {
                // Heights are stored as decimal text, so 2591 becomes "2591", which is what
                // GetCntrHeight returns.
                Cntr_height_ls = lsHeight.ToString();
                Cntr_height_ss = ssHeight.ToString();
            }
        }

        public void SetOperationStatus(CnrsMsg_Input_CNRSOS status)
        {
            lock (m_Locker)
            {
                Cnrs_check_status_ls = status.Cnrs_check_status_ls;
                Cdrs_recording_status_ls = status.Cdrs_recording_status_ls;
                Door_direction_check_status_ls = status.Door_direction_check_status_ls;
                Door_open_check_status_ls = status.Door_open_check_status_ls;
                // The message's ws fields fill the ss properties. The status must not be null,
                // since its fields are read directly.
                Cnrs_check_status_ss = status.Cnrs_check_status_ws;
                Cdrs_recording_status_ss = status.Cdrs_recording_status_ws;
                Door_direction_check_status_ss = status.Door_direction_check_status_ws;
                Door_open_check_status_ss = status.Door_open_check_status_ws;
            }
        }
        /// <summary>
        /// Clears only the landside container numbers and folder paths, leaving statuses and
        /// heights unchanged.
        /// </summary>
        public void ResetRecognizeResult_Landside()
        {
            lock (m_Locker)
            {
                Cntr_n_ls_left = string.Empty;
                Cdrs_folder_path_ls_left = string.Empty;
                Cntr_n_ls_right = string.Empty;
                Cdrs_folder_path_ls_right = string.Empty;
            }
        }
        public void ResetRecognizeResult_Seaside()
        {
            lock( m_Locker )
            {
                Cntr_n_ss_left = string.Empty;
                Cdrs_folder_path_ss_left = string.Empty;
                Cntr_n_ss_right = string.Empty;
                Cdrs_folder_path_ss_right = string.Empty;
            }
        }

        public void SetRecognizeResult( CnrsMsg_Input_CNRSRR message )
        {
            // The pad id is formatted outside the lock. Ids other than "1" or "2" leave every
            // field unchanged.
            string lp = Def_landing_pad_id.Format(message.Landing_pad_id);
            if (string.Equals(lp, "2"))
            {
                lock (m_Locker)
                {
                    Cntr_n_ls_left = message.Cntr_n_left;
                    Cdrs_folder_path_ls_left = message.Cdrs_folder_path_left;
                    Cntr_n_ls_right = message.Cntr_n_right;
                    Cdrs_folder_path_ls_right = message.Cdrs_folder_path_right;
                }
            }
            if (string.Equals(lp, "1"))
            {
                lock (m_Locker)
                {
                    Cntr_n_ss_left = message.Cntr_n_left;
                    Cdrs_folder_path_ss_left = message.Cdrs_folder_path_left;
                    Cntr_n_ss_right = message.Cntr_n_right;
                    Cdrs_folder_path_ss_right = message.Cdrs_folder_path_right;
                }
            }
        }

        public CnrsStatus DeepCopy()
        {
            lock (m_Locker)
            {
                // All properties are bytes or strings, so the member-wise clone shares no mutable
                // value with the original, though it does share the lock object.
                return (CnrsStatus)MemberwiseClone();
            }
        }
    }
}
