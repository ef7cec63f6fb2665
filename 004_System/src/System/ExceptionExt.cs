using System.Text;

namespace System
{
    public static class ExceptionExt
    {
        /// <summary>
        /// The message of the exception and of each inner exception, one per line.
        /// </summary>
        public static string GetAllMsg(this Exception ex)
        {
            var sb = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
                sb.AppendLine(e.Message);
            return sb.ToString().TrimEnd();
        }

        public static string ToAllMsg(this Exception ex)
        {
            return ex.GetAllMsg();
        }
    }
}
