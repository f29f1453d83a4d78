/*
 * Declares the main window: a refresh event, window state and bounds, the initial search type, and
 * calls to show, hide or close it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public interface IMainWindowView
    {
        event EventHandler RefreshRequested;

        /// <summary>
        /// WindowState, Bounds, RestoreBounds, Close, Hide and Show match members of
        /// System.Windows.Forms.Form, so a Form can satisfy them directly.
        /// </summary>
        FormWindowState WindowState
        {
            get;
            set;
        }

        Rectangle Bounds
        {
            get;
        }

        Rectangle RestoreBounds
        {
            get;
        }

        OptionsUpdateSearchType InitialSearchType
        {
            get;
            set;
        }

        void Close();
        void SetLaunchLocation(RelaunchLocation location);
        void RestoreWindowLayout();
        void Hide();
        void Show();
    }
}
