/*
 * Stores, reads and deletes a cached copy of a value in a byte blob, using the serializer each
 * subclass supplies. A read that can't load or deserialize the bytes clears the blob, so a bad
 * cache is dropped rather than kept.
 */
using System;
using System.IO;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.ObroVia.Configuration
{
	public abstract class LORVARELCacheOpsBase<A>
	{
		public abstract ISerializedRW<A> serializedRW { get; }

		public void store(ICachedBlob<byte[]> blob, A cfgSrc, ILog log) {
			blob.store(serializedRW.serialize(cfgSrc).toArray()).voidFold(
				_ => {
					if (log.isInfo()) log.info($"Fetched config cached to {blob}");
				},
				e => {
					// A failure that is an IOException whose message mentions "Disk full." is not
					// warned about; any other error is logged as a warning.
					var anderr = F.opt(e as IOException);
					if (
						(!anderr.exists(_e => _e.Message.Contains("Disk full."))) &&
						log.isWarn()
					) {
						log.warn($"Can't cache fetched config to {blob}: {e}");
					}
				}
			);
		}

		public Option<A> read(ICachedBlob<byte[]> blob, ILog log) {
			foreach (var bytes in blob.read()) {
				Either<string, A> either;
				// Folds both failure kinds, an unreadable blob and bytes the serializer rejects,
				// into one Left message; flatten merges the nested Either.
				either = bytes.toEither.map(
					e => $"Reading file failed: {e}",
					r => {
						var deser = serializedRW.deserialize(r);
						return deser.map(a => a.value)
							.toRight($"Can't deserialize {r} as {typeof(A)}");
					}
				).flatten();
				foreach (var error in either.leftValue) {
					if (log.isInfo()) {
						log.info($"Reading cached config from {blob} failed, will erase. " +
						         $"Error was: {error}");
					}
					delete(blob, log);
				}

				// Returns the value on success and None after an error, after the blob has been
				// cleared.
				return either.rightValue;
			}
			return F.none<A>();
		}

		public void delete(ICachedBlob blob, ILog log) {
			foreach (var exception in blob.clear().exception) {
				if (log.isInfo()) {
					log.info($"Deleting corrupt cached config from {blob} failed. " +
					         $"Error was: {exception}");
				}
			}
		}
	}
}
