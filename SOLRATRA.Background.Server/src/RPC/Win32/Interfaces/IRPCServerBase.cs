namespace SOLRATRA.RPC.Win32.Interfaces
{
	/// <summary>
	/// A client of an RPC server.
	/// </summary>
	public interface IRPCClientBase
	{
	}

	/// <summary>
	/// An object the background server publishes over IPC under its interface's name.
	/// </summary>
	public interface IRPCServerBase
	{
		void ClientAtteched(IRPCClientBase iRPCClientBase);

		void ClientDetached(IRPCClientBase iRPCClientBase);
	}
}
