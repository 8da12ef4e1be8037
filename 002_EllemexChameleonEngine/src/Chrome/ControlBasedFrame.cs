/*
 * Enforces the Open, Take, Free, Close lifecycle of a frame that shows a root node's template
 * inside a content control. Two flags hold the state, and each call throws if made out of order,
 * so a root must be freed before closing.
 */
using System;
using System.Windows.Controls;

using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.Chrome
{
    abstract class ControlBasedFrame : DialogFrame
    {
        protected ContentControl control;

        /// <summary>
        /// Set by Open and cleared by Close; Take and Free need it set.
        /// </summary>
        bool open;
        bool taken;

        public virtual void Open()
        {
            if (open)
                throw new Exception("already open");

            if (taken)
                throw new Exception("this cannot happen: root acquired in open");

            open = true;
        }

        public virtual void Take(RootNode root)
        {
            if (!open)
                throw new Exception("window is not open");

            if (taken)
                throw new Exception("root already acquired");

            // The control field is assigned by subclasses; the root's Template stays its content
            // until Free sets it to null.
            control.Content = root.Template;
            taken = true;
        }

        public virtual void Free()
        {
            if (!open)
                throw new Exception("window is not open");

            if(!taken)
                throw new Exception("root still not acquired");

            control.Content = null;
            taken = false;
        }

        public virtual void Close()
        {
            if(!open)
                throw new Exception("still not open");

            if(taken)
                throw new Exception("root is still acquired, you must Free() first");

            // The frame can be opened again after Close.
            open = false;
        }
    }
}
