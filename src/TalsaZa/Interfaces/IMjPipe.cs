namespace TalsaZa.Interfaces;

/// <summary>
/// 主进程与子进程间通信
/// </summary>
public interface IMjPipe
{
    /// <summary>
    /// 向管道发送数据
    /// </summary>
    /// <param name="msg"></param>
    void SendPipe(string? msg = null);
    /// <summary>
    /// 打开管道时的回调
    /// </summary>
    /// <param name="action"></param>
    void RegOnOpen(Action action);
}
