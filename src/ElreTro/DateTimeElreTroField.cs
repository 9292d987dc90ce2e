/*
 * Abstract base for date or time fields that can work as a pair of timers. SetTimerType marks a
 * field as a start or end timer, and an end field also keeps a reference to its start field.
 * GetElapsedTimeDisplay subtracts the start field's GetDateTime from its own, so both subclass
 * implementations must return a value for an elapsed time to appear.
 */
using System;

namespace ElreTro
{
	public abstract class DateTimeElreTroField : ElreTroField
    {
        public enum TimerType
        {
            None = 0,

            Start,

            End
        }

        public TimerType m_TimerType;
        public DateTimeElreTroField m_StartTimer;

        public abstract Nullable<DateTime> GetDateTime();

        public virtual void SetTimerType(TimerType TheType, DateTimeElreTroField StartFieldIfEnd)
        {
            m_TimerType = TheType;
            if (TheType == TimerType.End)
            {
                m_StartTimer = StartFieldIfEnd;
            }
        }

        public TimerType GetTimerType()
        {
            return m_TimerType;
        }

        public DateTimeElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired) 
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
		}

        public bool IsEndTimer()
        {
            return ( m_TimerType == TimerType.End ? true : false );
        }

        /// <summary>
        /// Returns null unless this is an end timer with a start field and both dates are set.
        /// Otherwise it returns the TimeSpan text: an end of 10:30 minus a start of 9:00 gives
        /// "01:30:00".
        /// </summary>
        public String GetElapsedTimeDisplay()
        {
            if( m_TimerType == TimerType.End && m_StartTimer != null )
            {
                Nullable<DateTime> StartTime = m_StartTimer.GetDateTime();
                Nullable<DateTime> EndTime = GetDateTime();
                if( StartTime != null && EndTime != null )
                {
                    return ( (DateTime)EndTime - (DateTime)StartTime ).ToString();
                }
            }

            return null;
        }
	}
}
