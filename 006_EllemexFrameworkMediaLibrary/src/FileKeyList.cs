/*
 * Pairs a File with an array of primary keys; tag names and the tag-key enumerator are not set by
 * the constructor and stay null until assigned.
 */
using System.Collections;
using System.Collections.Generic;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using System.Runtime.CompilerServices;

namespace Ellemex.Framework.MediaLibrary
{
    class FileKeyList
    {
        public FileKeyList(File file, int[] keyList)
        {
            this.File = file;
            PrimaryKeys = keyList;
        }

        public File File { get; set; }
        public int[] PrimaryKeys { get; set; }

        public List<string> TagNames { get; set; }

        public IEnumerator tagKeysIt { get; set; }
    }
}
