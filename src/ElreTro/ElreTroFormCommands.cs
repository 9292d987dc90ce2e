/*
 * Builds the shared set of form commands for one of two key layouts and collects them in a single
 * list. A caller runs initialize, choosing the layout, before reading any of the static command
 * fields; until then they are null. Each call replaces every command object and the list, so
 * references taken earlier keep pointing at the old objects.
 */
using System;
using System.Collections.Generic;

namespace ElreTro
{
    public class ElreTroFormCommands
    {
        /// <summary>
        /// Key format names are compared case-sensitively in initialize, so only these exact
        /// strings select a layout.
        /// </summary>
        public static string DEFAULT_KEY_FORMAT = "default";
        public static string REVERSE_KEY_FORMAT = "reverse";

        public static ElreTroCommand FORM_COMMAND_NEXT;
        public static ElreTroCommand FORM_COMMAND_BACK;
        public static ElreTroCommand FORM_COMMAND_CURRENT_OK;
        public static ElreTroCommand FORM_COMMAND_CURRENT_BACK;
        public static ElreTroCommand FORM_COMMAND_VERIFY;
        public static ElreTroCommand FORM_COMMAND_SUBMIT;
        public static ElreTroCommand FORM_COMMAND_MORE;
        public static ElreTroCommand FORM_COMMAND_RETURN;
        public static ElreTroCommand FORM_COMMAND_SHOW_INFO;
        public static ElreTroCommand FORM_COMMAND_EXIT;
        public static ElreTroCommand FORM_COMMAND_RETRY;
        public static ElreTroCommand FORM_COMMAND_SAVE_REPEATING_SEQUENCE;
        public static ElreTroCommand FORM_SELECT_FROM_LIST;
        /// <summary>
        /// Always thirteen entries in a fixed order, rebuilt by initialize; the order does not
        /// change with the key format.
        /// </summary>
        public static List<ElreTroCommand> ALL_FORM_COMMANDS;

        public static void initialize(String sKeyFormat)
        {
            String strKeyFormat = sKeyFormat;
            if (String.IsNullOrEmpty(strKeyFormat))
            {
                strKeyFormat = DEFAULT_KEY_FORMAT;
            }

            // Any other string matches neither branch, so the command fields keep whatever an
            // earlier call assigned (null on the first call) and the list below is filled from
            // those.
            if (strKeyFormat == DEFAULT_KEY_FORMAT)
            {
                // In this layout the second argument runs from 1 to 13 with each value used once;
                // Save takes 5, between OK and the first Back.
                FORM_COMMAND_NEXT = new ElreTroCommand("Next", 1, ElreTroCommand.Command.OK);
                FORM_COMMAND_VERIFY = new ElreTroCommand("Verify", 2, ElreTroCommand.Command.OK);
                FORM_COMMAND_SUBMIT = new ElreTroCommand("Submit", 3, ElreTroCommand.Command.OK);
                FORM_COMMAND_CURRENT_OK = new ElreTroCommand("OK", 4, ElreTroCommand.Command.OK);
                // Two separate Back commands share a label but are distinct objects with different
                // numbers, 6 and 7 here.
                FORM_COMMAND_BACK = new ElreTroCommand("Back", 6, ElreTroCommand.Command.BACK);
                FORM_COMMAND_CURRENT_BACK = new ElreTroCommand("Back", 7, ElreTroCommand.Command.BACK);

                FORM_COMMAND_RETRY = new ElreTroCommand("Retry", 8, ElreTroCommand.Command.OK);
                FORM_COMMAND_MORE = new ElreTroCommand("More", 9, ElreTroCommand.Command.OK);
                FORM_COMMAND_SHOW_INFO = new ElreTroCommand("Show Info", 10, ElreTroCommand.Command.OK);
                FORM_COMMAND_RETURN = new ElreTroCommand("Return", 11, ElreTroCommand.Command.OK);

                FORM_SELECT_FROM_LIST = new ElreTroCommand("ListSelect", 12, ElreTroCommand.Command.OK);
                FORM_COMMAND_SAVE_REPEATING_SEQUENCE = new ElreTroCommand("Save", 5, ElreTroCommand.Command.OK);
                FORM_COMMAND_EXIT = new ElreTroCommand("Exit", 13, ElreTroCommand.Command.OK);
            }
            else if (strKeyFormat == REVERSE_KEY_FORMAT)
            {
                // The reverse layout swaps the Command kind of every entry except Return and Exit,
                // which stay OK, and renumbers them, still using each value from 1 to 13 once; for
                // example Exit moves from 13 to 1 and Next from 1 to 5.
                FORM_COMMAND_NEXT = new ElreTroCommand("Next", 5, ElreTroCommand.Command.BACK);
                FORM_COMMAND_VERIFY = new ElreTroCommand("Verify", 6, ElreTroCommand.Command.BACK);
                FORM_COMMAND_SUBMIT = new ElreTroCommand("Submit", 7, ElreTroCommand.Command.BACK);
                FORM_COMMAND_CURRENT_OK = new ElreTroCommand("OK", 8, ElreTroCommand.Command.BACK);
                FORM_COMMAND_BACK = new ElreTroCommand("Back", 2, ElreTroCommand.Command.OK);
                FORM_COMMAND_CURRENT_BACK = new ElreTroCommand("Back", 3, ElreTroCommand.Command.OK);
                FORM_COMMAND_RETRY = new ElreTroCommand("Retry", 9, ElreTroCommand.Command.BACK);
                FORM_COMMAND_MORE = new ElreTroCommand("More", 10, ElreTroCommand.Command.BACK);
                FORM_COMMAND_SHOW_INFO = new ElreTroCommand("Show Info", 11, ElreTroCommand.Command.BACK);
                FORM_COMMAND_RETURN = new ElreTroCommand("Return", 12, ElreTroCommand.Command.OK);
                FORM_SELECT_FROM_LIST = new ElreTroCommand("ListSelect", 4, ElreTroCommand.Command.BACK);
                FORM_COMMAND_SAVE_REPEATING_SEQUENCE = new ElreTroCommand("Save", 13, ElreTroCommand.Command.BACK);
                FORM_COMMAND_EXIT = new ElreTroCommand("Exit", 1, ElreTroCommand.Command.OK);
            }

            // A fresh list is built on every call rather than cleared, so a caller holding the
            // previous list sees it unchanged.
            ALL_FORM_COMMANDS = new List<ElreTroCommand>();
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_NEXT);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_BACK);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_CURRENT_OK);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_CURRENT_BACK);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_VERIFY);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_SUBMIT);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_MORE);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_RETURN);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_SHOW_INFO);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_EXIT);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_RETRY);
            ALL_FORM_COMMANDS.Add(FORM_COMMAND_SAVE_REPEATING_SEQUENCE);
            ALL_FORM_COMMANDS.Add(FORM_SELECT_FROM_LIST);
        }
    }
}
