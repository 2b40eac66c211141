/*
 * Reads a whole text file asynchronously as UTF-8 and reports whether a path exists; a small
 * result type carries a render status together with HTML or an error message.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Us.Standard.UsTools.Core
{
    public static class KvpFileTools
    {
        /// <summary>
        /// 异步获取文件内容（真正的异步实现）
        /// </summary>
        /// <param name="filePath">文件完整路径</param>
        /// <returns>文件内容，如果文件不存在返回null</returns>
        public static async Task<String> GetContentAsync(string filePath)
        {
            // A blank path returns null, the same as a missing file.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }

            // ReadWrite sharing allows reading a file another process has open for writing, and
            // useAsync requests asynchronous file I/O for the read.
            try
            {
                // 使用异步文件流读取
                using (var stream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite,
                    bufferSize: 4096,
                    useAsync: true))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    // 使用异步读取方法
                    return await reader.ReadToEndAsync().ConfigureAwait(false);
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file or directory yields null instead of throwing.
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }
            catch (Exception e)
            {
                SollaRexLogTools.D("KvpFileTools.GetContentAsync error: " + filePath + " -> " + e.Message, null);
                // Any other error is logged with the path and then rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// 检查文件是否存在
        /// </summary>
        public static bool Exists(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }

            // A blank path returns false without touching the disk.
            return File.Exists(filePath);
        }

        /// <summary>
        /// 清空所有缓存（已无缓存，保留方法兼容调用）
        /// </summary>
        public static void ClearAll()
        {
          
        }

        /// <summary>
        /// 强制刷新指定文件（已无缓存，保留方法兼容调用）
        /// </summary>
        public static void Invalidate(string filePath)
        {
            
        }
    }

    /// <summary>
    /// 渲染结果类
    /// </summary>
    public class KvpRenderResult
    {
        public KvpRenderStatus Status { get; set; }
        /// <summary>
        /// Html and ErrorMessage default to empty strings, so the factories that do not set them
        /// never leave them null.
        /// </summary>
        public string Html { get; set; } = string.Empty;
        public string ErrorMessage { get; set; } = string.Empty;

        /// <summary>
        /// Each factory sets only the status and, where given, its HTML or message.
        /// </summary>
        public static KvpRenderResult Ok(string html) => new KvpRenderResult { Status = KvpRenderStatus.Ok, Html = html };
        public static KvpRenderResult Invalid() => new KvpRenderResult { Status = KvpRenderStatus.InvalidPath };
        public static KvpRenderResult NotFoundResult() => new KvpRenderResult { Status = KvpRenderStatus.NotFound };
        public static KvpRenderResult Error(string msg) => new KvpRenderResult { Status = KvpRenderStatus.ServerError, ErrorMessage = msg };
    }
}
