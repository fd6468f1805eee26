/*
 * Records pairing a replica's state with its binding, epoch and initial-pull completion flag.
 */
using System.Text.Json;

namespace SelvoNor.Services;

public sealed record UserDataReplicaContext(SelvoNor.CoreLogic.UserDataBinding Binding, long Epoch);
public sealed record UserDataReplicaSnapshot(
    SelvoNor.CoreLogic.UserDataState State,
    UserDataReplicaContext Context,
    bool InitialPullComplete);
