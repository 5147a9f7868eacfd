/*
 * Carries replication jobs over a byte stream as comma-separated text header lines, each ended by
 * a newline, with raw payload bytes after part headers. A writer from OpenWrite emits the PRS,v1
 * line, then for each AddOperation an op line, a body part header giving the JSON length, and the
 * JSON itself, and may close with End. A reader from OpenRead checks the PRS line on its first
 * ReadOperation call, then returns one job per call and saves any non-body parts to temporary
 * files. Header and payload reads share one 64 KB buffer, so they must stay in strict stream
 * order.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using RepGestionBase;
using RepGestionBase.Replication;
using System.Security.Cryptography;
using System.IO;
using TemplateObjet;
using EmbeddedHttpServer.Utils;

namespace RepDaemon.ClientApi
{
	/// <summary>
	/// Flux permettant de transférer des opérations de réplication
	/// </summary>
	public class ReplicationStream : IDisposable
	{
		/// <summary>
		/// Folder for received non-body parts; only OpenRead sets it.
		/// </summary>
		private string _TmpPath;
		/// <summary>
		/// Owned by this instance: Dispose disposes it.
		/// </summary>
		private Stream _InnerStream;

		/// <summary>
		/// Shared by ReadHeader and CopyDataToStream; only OpenRead allocates it, so the reading
		/// methods need a stream opened that way.
		/// </summary>
		private byte[] _BufferRead;
		private int _BufferReadPosition;
		private int _BufferReadLen;

		JsonSerializer _Serializer = new JsonSerializer();

		/// <summary>
		/// Set once the first ReadOperation call has consumed and checked the PRS line.
		/// </summary>
		private bool _Inited;
		/// <summary>
		/// After an end-of-stream line, every later ReadOperation returns null without reading.
		/// </summary>
		private bool _EndOfStream;

		private string _ReadingOperationGuid;
		/// <summary>
		/// Body bytes of the operation being received, kept across calls so that a body part with a
		/// positive resume offset can continue into it.
		/// </summary>
		private MemoryStream _ReadingOperationData;

		private ReplicationStream(Stream innerStream)
		{
			_InnerStream = innerStream;
		}

		public static ReplicationStream OpenWrite(ReplicationDaemon repDaemon, Stream outputStream)
		{
			var ret = new ReplicationStream(outputStream);
			ret.WriteHeader("PRS", "v1");
			return ret;
		}

		public static ReplicationStream OpenRead(ReplicationDaemon repDaemon, Stream inputStream)
		{
			return new ReplicationStream(inputStream) {
				_TmpPath = repDaemon.Config.TmpExePath,
				_BufferRead = new byte[65536]
			};
		}

		public void Dispose()
		{
			_InnerStream.Dispose();
		}

		void FillReadBuffer()
		{
			_BufferReadPosition = 0;
			// A result of zero means the inner stream has ended, which both callers turn into an
			// error.
			_BufferReadLen = _InnerStream.Read(_BufferRead, 0, _BufferRead.Length);
		}

		void WriteHeader(params string[] txt)
		{
			// Example: ("op", guid) gives "op,<guid>\n"; a field holding a comma or newline would
			// be split differently by ReadHeader.
			var data = Encoding.UTF8.GetBytes(string.Join(",", txt) + "\n");
			_InnerStream.Write(data, 0, data.Length);
		}

		void WritePartHeader(string objectType, string objectGuid, long objectTransferLen, long objectResumeAt, string objectResumeSha1)
		{
			WriteHeader(objectType, objectGuid, objectTransferLen.ToString(), objectResumeAt.ToString(), objectResumeSha1);
		}

		void ReadPartHeader(ProgressTraitment tt, out string objectType, out string objectGuid, out long objectTransferLen, out long objectResumeAt, out string objectResumeSha1)
		{
			var part = ReadHeader(tt);
			// Fields are expected in WritePartHeader order; Convert.ToInt64 throws on non-numeric
			// lengths.
			if (part.Length < 5)
				throw new Exception("Erreur de format de flux : les informations de l'objet sont incomplètes");

			objectType = part[0];
			objectGuid = part[1];
			objectTransferLen = Convert.ToInt64(part[2]);
			objectResumeAt = Convert.ToInt64(part[3]);
			objectResumeSha1 = part[4];
		}

		string[] ReadHeader(ProgressTraitment tt)
		{
			// The newline is not kept; a line longer than 1024 bytes throws instead of growing the
			// array.
			var r = new byte[1024];
			var rl = 0;

			while (true) {
				// Refills only when the buffer is used up; an empty read before the newline means
				// the stream ended mid-header.
				if (_BufferReadPosition >= _BufferReadLen) {
					tt.CancelCheck();
					FillReadBuffer();
					if (_BufferReadLen == 0)
						throw new Exception("Fin de flux prématurée");
				}
				var val = _BufferRead[_BufferReadPosition++];
				if (val == '\n') {
					return Encoding.ASCII.GetString(r, 0, rl).Split(',');
				} else if (rl >= r.Length) {
					throw new Exception("Erreur de format de flux (entête trop grande?)");
				}
				r[rl++] = val;
			}
		}

		/// <summary>
		/// Envoi une opération de réplication
		/// </summary>
		/// <param name="repJob">Opération à ajouter</param>
		public void AddOperation(ProgressTraitment tt, RepJob repJob, bool sendMedia = false)
		{
			// Sends an op line, then a body header with the JSON size, resume offset 0 and an
			// empty hash, then the JSON bytes.
			var guidStr = repJob.Id.ToString();
			WriteHeader("op", guidStr);

			// Corps
			using (var ms = new MemoryStream()) {
				// Disposing the StreamWriter flushes the JSON into ms without closing it, so
				// ms.Length and the copy below still work.
				using (var ms2 = new NonClosingStream(ms)) {
					using (var sw = new StreamWriter(ms2)) {
						_Serializer.Serialize(sw, repJob);
					}
				}
				WritePartHeader("body", guidStr, ms.Length, 0, "");
				ms.Seek(0, SeekOrigin.Begin);
				tt.Copy(ms, _InnerStream, -1, 131072, 0, 0, true);
			}
		}

		/// <summary>
		/// Envoi un signal de fin de flux
		/// Il n'ets pas obligatoire, mais il permet d'optimiser l'envoi (optionnel) et la lecture
		/// </summary>
		public void End()
		{
			// A reader seeing this line sets _EndOfStream and returns null from then on.
			WriteHeader("end-of-stream");
		}

		string GetTmpFilename(string headerType, string guid)
		{
			// Resolves the name and throws unless its folder is exactly _TmpPath (or the current
			// folder when empty), so a guid holding directory parts is rejected.
			var path = Path.Combine(_TmpPath, string.Format(".{0}.{1}.tmp-receive", headerType, guid));
			var baseDir = Path.GetFullPath(string.IsNullOrEmpty(_TmpPath) ? "." : _TmpPath)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			var fileDir = Path.GetDirectoryName(Path.GetFullPath(path));
			if (fileDir == null || !string.Equals(fileDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), baseDir, StringComparison.OrdinalIgnoreCase))
				throw new Exception("Erreur de format de flux : identifiant d'objet invalide");
			return path;
		}

		void CopyDataToStream(ProgressTraitment tt, long length, Stream outputStream)
		{
			// Takes buffered bytes first; e.g. 100 buffered and length 300 writes 100, refills,
			// writes 200, and leaves the rest for the next header.
			while (length > 0) {
				if (_BufferReadPosition >= _BufferReadLen) {
					tt.CancelCheck();
					FillReadBuffer();
					if (_BufferReadLen == 0)
						throw new Exception("Fin de flux prématurée");
				}
				var count = (int)Math.Min(length, _BufferReadLen - _BufferReadPosition);
				outputStream.Write(_BufferRead, _BufferReadPosition, count);
				_BufferReadPosition += count;
				length -= count;
			}
		}

		void ReadIntoStream(ProgressTraitment tt, Stream outputStream, long objectTransferLen, long objectResumeAt, string objectResumeSha1)
		{
			// Resuming needs at least that many bytes already present; writing then overwrites
			// from the offset.
			if (objectResumeAt > 0) {
				if (outputStream.Length < objectResumeAt)
					throw new Exception("Impossible de reprendre au point annoncé : les données antérieures n'ont pas été reçues !");
				outputStream.Seek(objectResumeAt, SeekOrigin.Begin);
			}
			CopyDataToStream(tt, objectTransferLen, outputStream);
			// Example: resume 100 plus 50 new bytes leaves exactly 150, cutting anything longer
			// left by an earlier attempt.
			outputStream.SetLength(objectResumeAt + objectTransferLen);
		}

		/// <summary>
		/// lecture d'une opération
		/// </summary>
		public RepJob ReadOperation(ProgressTraitment tt)
		{
			if (!_Inited) {
				var headerData = ReadHeader(tt);
				if (headerData[0] != "PRS")
					throw new NotSupportedException("Ce flux n'est pas un flux de réplication Polaris");
				_Inited = true;
			}

			if (_EndOfStream)
				return null;

			string objectType, objectGuid, objectResumeSha1;
			long objectTransferLen, objectResumeAt;

			// Each call expects an op line or end-of-stream; any other first field is a format
			// error.
			var data = ReadHeader(tt);
			switch (data[0]) {
				case "end-of-stream":
					_EndOfStream = true;
					return null;
				case "op":
					break;
				default:
					throw new Exception("Erreur de format de flux : opération non attendue");
			}

			_ReadingOperationGuid = data[1];

			// Non-body parts may precede the body; the loop ends only through the body branch,
			// which returns the job or throws.
			do {
				ReadPartHeader(tt, out objectType, out objectGuid, out objectTransferLen, out objectResumeAt, out objectResumeSha1);
				if (objectType == "body") {
					if (objectResumeAt > 0 && _ReadingOperationData == null)
						throw new Exception("Impossible de reprendre au point annoncé : aucune opération en attente de reprise de réception");
					// Offset 0 starts a fresh buffer, disposing any earlier one; a positive offset
					// continues the existing buffer.
					if (objectResumeAt <= 0) {
						if (_ReadingOperationData != null)
							_ReadingOperationData.Dispose();
						_ReadingOperationData = new MemoryStream();
					}
					ReadIntoStream(tt, _ReadingOperationData, objectTransferLen, objectResumeAt, objectResumeSha1);
					// On a deserialization error the buffered body is dropped, so no later resume
					// builds on it, and the error is rethrown.
					try {
						// Lire la réplication
						_ReadingOperationData.Seek(0, SeekOrigin.Begin);
						using (var sr = new StreamReader(_ReadingOperationData))
						using (var jr = new JsonTextReader(sr))
							return _Serializer.Deserialize<RepJob>(jr);
					} catch {
						_ReadingOperationData.Dispose();
						_ReadingOperationData = null;
						throw;
					}
				} else {
					// Média ou signature
					var destData = File.Open(GetTmpFilename("media", objectGuid), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
					using (destData)
						ReadIntoStream(tt, destData, objectTransferLen, objectResumeAt, objectResumeSha1);
				}
			} while (objectType != "body");

			throw new Exception("Erreur générale de format de flux");
		}
	}
}
