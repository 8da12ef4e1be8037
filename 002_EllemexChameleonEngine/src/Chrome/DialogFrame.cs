/*
 * Declares the frame lifecycle Open, Take, Free, Close, plus a delegate type receiving a
 * DataCarrier.
 */
using System.Windows.Controls;

using Managed;

namespace Ellemex.Chameleon.Engine.Chrome
{
    interface DialogFrame
    {
        void Open();
        void Take(TreeNodes.RootNode root);
        void Free();
        void Close();
    }
}

namespace Managed
{
    delegate void RealCallDelegate(DataCarrier carrier);
}
