/// <summary>
/// 上传状态（Progress 用）
/// </summary>
public enum UploadState
{
}
