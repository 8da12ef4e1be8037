/*
 * Metadata provider for one URI; it adds nothing of its own and passes the URI straight to
 * BasicMetadataProvider.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.MediaLibrary
{
    class FileInfoProvider : BasicMetadataProvider
    {
        public FileInfoProvider(Uri uri)
            : base(uri)
        {
        }
    }
}
