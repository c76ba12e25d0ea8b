/// <summary>
/// mht文件中的一个文件（HtmlToMht 用）
/// </summary>
public class MhtFileModel
{
    /// <summary>
    /// 文件相对路径，包括文件名
    /// </summary>
    public string FilePath { get; set; }

    /// <summary>
    /// 文件MIME类型
    /// </summary>
    public string MineType { get; set; }

    /// <summary>
    /// 编码后的文件内容
    /// </summary>
    public string FileContent { get; set; }

    /// <summary>
    /// 内容编码（base64）
    /// </summary>
    public string Encoding { get; set; }
}
