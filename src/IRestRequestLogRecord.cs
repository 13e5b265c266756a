namespace Elnerex.Wildcat.RestClient
{
    interface IRestRequestLogRecord : ILogRecord
    {
        IRestRequestLogRecord AppendRequestData();

        IRestRequestLogRecord AppendErrorInfo();
    }
}
