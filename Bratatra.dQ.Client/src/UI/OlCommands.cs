/*
 * Finds and switches off Outlook command bar controls by fixed control ID, and hides the control
 * right after the CreateRule entry on a given bar. FindDisabledCommands gathers every match across
 * all command bars into a list for the caller, choosing the ID set by the client's Outlook
 * version. MakeCommandsDisable disables matches inside one bar using the 2007 ID set, whatever the
 * version. MakeJunkInvisible works on one bar by position. The class keeps no state between calls.
 */
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Office;
using VersionType = Bratatra.dQ.DataContracts.VersionType;

namespace Bratatra.dQ.Client.UI
{
    /// <summary>
    /// Deals with controlling and disabling Outlook commands. 
    /// </summary>
    internal static class OlCommands
    {
        public static List<CommandBarControl> FindDisabledCommands(CommandBars pCommandBars)
        {
            List<CommandBarControl> commands = new List<CommandBarControl>();

            // Only Outlook2003 gets the shorter list; every other version value falls to the 2007
            // list.
            Type enumType = (ClientManager.This.Version == VersionType.Outlook2003) ? typeof(Disabled2003CommandType) : typeof(Disabled2007CommandType);

            //
            // Find commands by ID number on the "_CommandBars" object.  Store found commands in a list.
            //
            foreach (int i in Enum.GetValues(enumType))
            {
                // Enum.GetValues yields values in ascending numeric order, so IDs are searched
                // from lowest to highest rather than in declaration order. FindControls returns
                // every control with that ID across the bars, or null when none matches.
                CommandBarControls mailCommands = (pCommandBars as _CommandBars).FindControls(System.Type.Missing, i);

                if (mailCommands != null)
                {
                    // The COM collection is 1-based, hence j + 1: for Count 3, items 1, 2 and 3
                    // are added.
                    for (int j = 0; j < mailCommands.Count; j++)
                    {
                        commands.Add(mailCommands[j + 1]);
                    }
                }
            }

            // The list may be empty. Nothing is disabled here; the caller acts on the returned
            // controls.
            return commands;
        }

        public static void MakeCommandsDisable(CommandBar pCommandBar)
        {
            //
            // In Office 2007, a CommandBarControl must also be part of a CommandBar other Outlook will crash.
            //
            Type enumType =   typeof(Disabled2007CommandType);

            // Uses the 2007 list whatever the client version, so its extra entries are searched
            // even under Outlook 2003.
            foreach (int i in Enum.GetValues(enumType))
            {
                // The final true makes FindControl search sub-controls too, but it returns only
                // the first match for each ID.
                CommandBarControl control = pCommandBar.FindControl(System.Type.Missing, i, System.Type.Missing, System.Type.Missing, true);

                if (control != null)
                {
                    control.Enabled = false;
                }
            }
        }

        public static void MakeJunkInvisible(CommandBar pCommandBar)
        {
            // Only a top-level control has its index in this bar, and the last one has none after it.
            CommandBarControl control = pCommandBar.FindControl(System.Type.Missing, (int)UsefulCommandType.CreateRule, System.Type.Missing, System.Type.Missing, false);

            if (control != null && control.Index < pCommandBar.Controls.Count)
            {
                // With 10 controls and CreateRule at index 4, control 5 is hidden; with CreateRule
                // at index 10 the guard above skips this block.
                if (pCommandBar.Controls[control.Index + 1]!=null)
                {
                    pCommandBar.Controls[control.Index + 1].Visible = false;
                }
            }
        }

        /// <summary>
        /// A grouping of commands we will attempt to disable.
        /// </summary>
        private enum Disabled2003CommandType
        {
            Save = 3,
            SaveAs = 748,
            Copy = 19,
            Cut = 21,
            Paste = 22,
            Reply = 354,
            ReplyAll = 355,
            Forward = 356,
            ForwardItems = 1970,
            InspectorDelete = 31393,
            CopyToFolder = 1676,
            MoveToFolder = 1679,
            MoveToFolder2 = 2778,
            ForwardAsAttachment = 13158, 
            BlockSender = 9786,
            SafeSender = 9787,
            SafeRecipient = 9788,
            NotJunk = 9789,
            NotJunk2 = 9652,
            JunkOptions = 9790,
            SafeDomain = 10028
        };

        /// <summary>
        /// Holds every ID of the 2003 list with the same values, plus 13 more entries; all values
        /// are distinct.
        /// </summary>
        private enum Disabled2007CommandType
        {
            Save = 3,
            SaveAs = 748,
            Copy = 19,
            Cut = 21,
            Paste = 22,
            Reply = 354,
            ReplyAll = 355,
            Forward = 356,
            ForwardItems = 1970,
            InspectorDelete = 31393,
            CopyToFolder = 1676,
            MoveToFolder = 1679,
            MoveToFolder2 = 2778,
            ForwardAsAttachment = 13158,
            BlockSender = 9786,
            SafeSender = 9787,
            SafeRecipient = 9788,
            NotJunk = 9789,
            NotJunk2 = 9652,
            JunkOptions = 9790,
            SafeDomain = 10028,
            CopyFolder = 2499,
            DeleteFolder = 2500,
            MoveFolder = 2506,
            RenameFolder = 2512,
            ShareFolder = 5649,
            ShareFolder2 = 11263,
            ChangeSharingPermissions = 32811,
            NewFolder = 1660,
            NewFolder2 = 1755,
            Archive = 1886,
            CloseFolder = 1103,
            PropertiesFor = 2502,
            FolderProperties = 750
        };

        /// <summary>
        /// CreateRule's ID serves only as a position anchor for MakeJunkInvisible; that control
        /// itself is left unchanged.
        /// </summary>
        private enum UsefulCommandType
        {
            CreateRule = 721
        };

    }
}
