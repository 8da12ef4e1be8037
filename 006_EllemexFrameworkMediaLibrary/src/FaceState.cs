namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// 人脸类的状态
    /// </summary>
    public enum FaceState
    {

        /// <summary>
        /// Deleted is negative, below Undefined. Zero, Undefined, is the default for an unset
        /// FaceState.
        /// </summary>
        Deleted = -1,               // 已删除     
        Undefined = 0,              // 未定义，人脸检测返回的值
        Hidden = 1,                 // 隐藏文件中包含人脸的图像的结果（隐藏文件是 EntityFolderStateEx.Hidden）
        Unnamed = 2,                // 已有的[未命名]类人脸
        Ignored = 3,                // 测试结果未知的人脸（不是人脸的检测）
        Suggested = 4,              // 预测结果
        ConfirmSuggested = 5,       // 已经被识别的人脸
        Confirmed = 6,              // 已确认的人脸
    };
}
