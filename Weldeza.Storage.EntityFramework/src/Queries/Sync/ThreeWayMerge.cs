/*
 * Merges a property's original, local and server values during sync. Whichever side still equals
 * the original made no change, so the other side wins, and when both sides changed the server
 * wins. The Resolve overloads use the local value as the original for an InSync property and the
 * backup otherwise. They report SyncNeeded when the merged result still differs from the server.
 * Overloads cover longs, nullable longs, id arrays, sets, int-backed enums and equatable types.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.Sync
{
    public static class ThreeWayMerge
    {
		/// <summary>
		/// Example: original 3, local 3, server 8 gives 8; original 3, local 5, server 3 gives 5;
		/// original 3, local 5, server 8 gives 8.
		/// </summary>
		public static long? Merge(long? original, long? local, long? server)
		{
			if (local == original) return server;
			if (server == original) return local;
			return server;
		}

		/// <summary>
		/// A null original never equals a long, so it always yields server.
		/// </summary>
		public static long Merge(long? original, long local, long server)
		{
			if (local == original) return server;
			if (server == original) return local;
			return server;
		}

		/// <summary>
		/// Arrays are compared with SetEquals rather than by reference; the returned array is one
		/// of the arguments, not a copy.
		/// </summary>
		public static long[] Merge(long[] original, long[] local, long[] server)
		{
			original ??= Array.Empty<long>();
			server ??= Array.Empty<long>();

			if (local.SetEquals(original)) return server;
			if (server.SetEquals(original)) return local;
			return server;
		}

		/// <summary>
		/// Example: original {1,2}, local {1,2,4}, server {2,1} gives the local set, since
		/// HashSet.SetEquals ignores order.
		/// </summary>
		public static HashSet<long> Merge(HashSet<long> original, HashSet<long> local, HashSet<long> server)
		{
			original ??= new HashSet<long>();
			server ??= new HashSet<long>();

			if (local.SetEquals(original)) return server;
			if (server.SetEquals(original)) return local;
			return server;
		}

		/// <summary>
		/// A null local or server makes the other side win before Equals is called, so Equals is
		/// only invoked on a non-null value.
		/// </summary>
		public static T Merge<T>(T original, T local, T server)
			where T : IEquatable<T>
		{
			if (local is null) return server;
			if (server is null) return local;
			if (local.Equals(original)) return server;
			if (server.Equals(original)) return local;
			return server;
		}

		/// <summary>
		/// Nullable Equals treats two nulls as equal, so a null original and null local return
		/// server.
		/// </summary>
		public static T? Merge<T>(T? original, T? local, T? server)
			where T : struct, IEquatable<T>
		{
			if (local.Equals(original)) return server;
			if (server.Equals(original)) return local;
			return server;
		}

		public static (PropertySyncStatus, long) Resolve(
			PropertySyncStatus propertyStatus,
			long local,
			long? backup,
			long server)
		{
			// An InSync property has no pending edit, so local itself serves as the original.
			// Otherwise the backup holds the value last agreed with the server.
			long? sourceValue = propertyStatus == PropertySyncStatus.InSync ? local : backup;
			long value = Merge(sourceValue, local, server);
			// SyncNeeded means the merged value still differs from the server and must be uploaded.
			// Example: backup 5, local 7, server 5 gives 7 and SyncNeeded.
			var syncStatus = server == value ? PropertySyncStatus.InSync : PropertySyncStatus.SyncNeeded;
			return (syncStatus, value);
		}

		public static (PropertySyncStatus, long?) Resolve(
			PropertySyncStatus propertyStatus,
			long? local,
			long? backup,
			long? server)
		{
			long? sourceValue = propertyStatus == PropertySyncStatus.InSync ? local : backup;
			long? value = Merge(sourceValue, local, server);
			var syncStatus = server == value ? PropertySyncStatus.InSync : PropertySyncStatus.SyncNeeded;
			return (syncStatus, value);
		}

		/// <summary>
		/// All three arrays default to empty first, so a null server list resolves like an empty
		/// one and is InSync when the merge also yields an empty list.
		/// </summary>
		public static (PropertySyncStatus, long[]) Resolve(
			PropertySyncStatus propertyStatus,
			long[] local,
			long[] backup,
			long[] server)
		{
			local ??= Array.Empty<long>();
			backup ??= Array.Empty<long>();
			server ??= Array.Empty<long>();

			var sourceValue = propertyStatus == PropertySyncStatus.InSync ? local : backup;
			var value = Merge(sourceValue, local, server);
			var syncStatus = server.SetEquals(value) ? PropertySyncStatus.InSync : PropertySyncStatus.SyncNeeded;
			return (syncStatus, value);
		}

		public static (PropertySyncStatus, HashSet<long>) Resolve(
			PropertySyncStatus propertyStatus,
			HashSet<long> local,
			HashSet<long> backup,
			HashSet<long> server)
		{
			local ??= new HashSet<long>();
			backup ??= new HashSet<long>();
			server ??= new HashSet<long>();

			var sourceValue = propertyStatus == PropertySyncStatus.InSync ? local : backup;
			var value = Merge(sourceValue, local, server);
			var syncStatus = server.SetEquals(value) ? PropertySyncStatus.InSync : PropertySyncStatus.SyncNeeded;
			return (syncStatus, value);
		}

		/// <summary>
		/// The (int)(object) unboxing requires an int-backed enum and throws InvalidCastException
		/// for other underlying types. The int values go to the generic Resolve, and the result is
		/// cast back to T.
		/// </summary>
		public static (PropertySyncStatus, T) ResolveEnum<T>(
			PropertySyncStatus currentSyncStatus, T currentLocalValue, T backupValue, T serverValue)
			where T : Enum
		{
			(PropertySyncStatus propSyncStatus, int value) =
				Resolve(currentSyncStatus, (int)(object)currentLocalValue, (int)(object)backupValue, (int)(object)serverValue);

			return (propSyncStatus, (T)(object)value);
		}

		public static (PropertySyncStatus, T) Resolve<T>(
			PropertySyncStatus currentSyncStatus, T currentLocalValue, T backupValue, T serverValue)
			where T : IEquatable<T>
		{
			T sourceValue = currentSyncStatus == PropertySyncStatus.InSync ? currentLocalValue : backupValue;
			T value = Merge(sourceValue, currentLocalValue, serverValue);
			// A null server value counts as matching only a null result, so Equals is never called
			// on null.
			var syncStatus = (serverValue == null ? value == null : serverValue.Equals(value))
				? PropertySyncStatus.InSync
				: PropertySyncStatus.SyncNeeded;
			return (syncStatus, value);
		}

		/// <summary>
		/// Example: status SyncNeeded, backup 4, local 4, server null; local equals the original,
		/// so the server's null wins, and the status becomes InSync because both are null.
		/// </summary>
		public static (PropertySyncStatus, T?) Resolve<T>(
			PropertySyncStatus currentSyncStatus, T? currentLocalValue, T? backupValue, T? serverValue)
			where T : struct, IEquatable<T>
		{
			T? sourceValue = currentSyncStatus == PropertySyncStatus.InSync ? currentLocalValue : backupValue;
			T? value = Merge(sourceValue, currentLocalValue, serverValue);
			var syncStatus = (serverValue?.Equals(value) ?? !value.HasValue)
				? PropertySyncStatus.InSync
				: PropertySyncStatus.SyncNeeded;
			return (syncStatus, value);
		}
    }
}
