/*
 * Bit flags for a file's processing state, so states can combine: MetadataNeedWriteBack |
 * IsFileDeleting gives 0x0002 | 0x0008 = 0x000A.
 */
using System;

namespace Ellemex.Framework.MediaLibrary
{
    [Flags]
    public enum FileStates
    {

        None = 0,
        FaceDetected = 0x0001,              // 已经进行人脸检测
        MetadataNeedWriteBack = 0x0002,     // 标签待回写
        MetadataWritingBack = 0x0004,       // 标签正在回写
        IsFileDeleting = 0x0008,            // 对应的单个文件正在删除
        IsFileDeleted = 0x0010,             // 对应的单个文件已经删除
        IsFolderDeleting = 0x0020,          // 对应的文件夹正在删除
    }
}
