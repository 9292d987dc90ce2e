/*
 * Holds a command's display text, an ordering number and one of the eight kinds in the Command
 * enumeration. The constructor stores all three through the public setters, and each getter
 * returns its stored field unchanged.
 */
namespace ElreTro
{
    public class ElreTroCommand
    {
        /// <summary>
        /// Each member has an explicit value from 0 to 7, so a cast between int and Command keeps
        /// these numbers.
        /// </summary>
        public enum Command
        {
            BACK = 0,
            CANCEL = 1,
            EXIT = 2,
            HELP = 3,
            ITEM = 4,
            OK = 5,
            SCREEN = 6,
            STOP = 7
        };

        protected string m_sDisplay;
        protected int m_iOrder;
        protected Command m_iMIDPFunction;

        public ElreTroCommand(string sDisplay, int iOrder, Command iMIDPFunction)
        {
            setDisplay(sDisplay);
            setOrder(iOrder);
            setMIDPFunction(iMIDPFunction);
        }

        public Command getMIDPFunction()
        {
            return m_iMIDPFunction;
        }

        public void setMIDPFunction(Command function)
        {
            m_iMIDPFunction = function;
        }

        public int getOrder()
        {
            return m_iOrder;
        }

        public void setOrder(int priority)
        {
            m_iOrder = priority;
        }

        public string getDisplay()
        {
            return m_sDisplay;
        }

        public void setDisplay(string display)
        {
            m_sDisplay = display;
        }
    }
}
