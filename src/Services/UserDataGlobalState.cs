/*
 * Records for a user-data sync conflict and for an intent to finish activity at a replica
 * revision.
 */
using System;
using System.Collections.Generic;

namespace SelvoNor.Services;

public sealed record UserDataConflict(
    string Kind,
    string Key,
    IReadOnlyList<Guid> OperationIds,
    int CloudVersion);

public sealed record UserDataActivityFinishIntent(UserDataReplicaContext Context, long Revision);
