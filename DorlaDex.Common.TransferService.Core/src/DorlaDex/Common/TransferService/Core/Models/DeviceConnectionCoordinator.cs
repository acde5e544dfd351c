/*
 * Lets one connect or reset run per device address. RunAsync claims a free address by storing a
 * Claim under claimLock and running the work via RunHeldAsync, or waits on the holder's completion
 * task and loops. A Connect behind a running Connect returns that connect's true result; other
 * pairings, or a failed connect, wait for the address to free up. SweepStuckClaims drops claims
 * older than heldTooLongMs, cancels their work and completes them with false; Release removes only
 * a claim that is still the stored one. An AsyncLocal set of held addresses makes a nested claim
 * throw instead of deadlocking.
 */
using DorlaDex.Common.Utilities;

namespace DorlaDex.Common.TransferService.Core.Models;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Tracks which device address has a connect or reset in flight and when each last ended.
///
/// Only one operation per address may be in flight at a time - everything else on the same card
/// waits its turn, and a connect that is already running feeds the attempt being made on its
/// behalf instead of opening a second connection beside it.
/// </summary>
public sealed class DeviceConnectionCoordinator
{
    // How long an operation may hold an address before it is treated as stuck and let go of
    // for good. Failing a new attempt promptly is what gets it made again.
    private const int DefaultHeldTooLongMs = 150000;

    // How long an operation may wait for the work already queued ahead of it on this address.
    private const int DefaultMaxWaitMs = 150000;

    /// <summary>
    /// May be null: every log call goes through ?., so logging is simply skipped.
    /// </summary>
    private readonly ILogger logger;
    /// <summary>
    /// Measured from a claim's StartedUtc; with 0, every claim counts as stuck on the next sweep.
    /// </summary>
    private readonly int heldTooLongMs;
    /// <summary>
    /// Measured from entry to RunAsync and shared by all its retry rounds; it bounds waiting only,
    /// not the caller's own work once the address is claimed.
    /// </summary>
    private readonly int maxWaitMs;

    public DeviceConnectionCoordinator(ILogger logger) : this(logger, DefaultHeldTooLongMs, DefaultMaxWaitMs)
    {
    }

    public DeviceConnectionCoordinator(ILogger logger, int heldTooLongMs, int maxWaitMs)
    {
        this.logger = logger;
        this.heldTooLongMs = heldTooLongMs;
        this.maxWaitMs = maxWaitMs;
    }

    /// <summary>
    /// Guards claims and claimSequence; it is never held across an await, and swept claims are
    /// cancelled and completed only after it is let go.
    /// </summary>
    private readonly object claimLock = new();
    /// <summary>
    /// At most one Claim per address; a present key is what makes the address busy.
    /// </summary>
    private readonly Dictionary<ulong, Claim> claims = new();
    private int claimSequence;

    // When a call is being made by something that already holds an address, that is the call
    // making it - treating it as a call asking for something it is already holding would simply
    // wait for itself.
    private readonly AsyncLocal<HashSet<ulong>> heldByFlow = new();

    /// <summary>
    /// Whether an operation for this address is running now.
    /// </summary>
    public bool IsBusy(ulong deviceAddress)
    {
        lock (claimLock)
        {
            return this.claims.ContainsKey(deviceAddress);
        }
    }

    /// <summary>
    /// How many operations are in flight right now, across all addresses.
    /// </summary>
    public int InFlightCount
    {
        get
        {
            lock (claimLock)
            {
                return this.claims.Count;
            }
        }
    }

    /// <summary>
    /// Runs <paramref name="work"/> with this address held - waiting for whatever already holds
    /// it, until <paramref name="cancellationToken"/> is cancelled or it has to be given up on.
    /// </summary>
    /// <returns>
    /// The outcome of the work it ran, or of an identical operation that was already in flight
    /// on this address.
    /// </returns>
    public async Task<bool> RunAsync(ulong deviceAddress, DeviceOperationKind kind, Func<CancellationToken, Task<bool>> work, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(work);

        // AsyncLocal values flow down into awaited calls, so this is the set installed by any
        // RunHeldAsync further up this call chain.
        HashSet<ulong>? callerHeld = this.heldByFlow.Value;
        if (callerHeld != null && callerHeld.Contains(deviceAddress))
        {
            throw new InvalidOperationException($"A connection operation for {deviceAddress:X12} is already held by this flow - a nested claim would wait for itself");
        }

        this.SweepStuckClaims();

        // Fixed once here; later rounds reuse it, so repeated waits never stretch past maxWaitMs
        // in total.
        DateTime deadlineUtc = DateTime.UtcNow.AddMilliseconds(this.maxWaitMs);

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            Claim? ours = null;
            Claim? holder;

            lock (this.claimLock)
            {
                if (!this.claims.TryGetValue(deviceAddress, out holder))
                {
                    ours = new Claim(deviceAddress, kind, ++this.claimSequence);
                    this.claims[deviceAddress] = ours;
                    holder = null;
                }
            }

            if (ours != null)
            {
                return await this.RunHeldAsync(ours, work, cancellationToken).ConfigureAwait(false);
            }

            // Only Connect joining Connect shares a result; a Reset never takes a connect's
            // result, and nothing joins a Reset.
            bool joinable = holder!.Kind == DeviceOperationKind.Connect && kind == DeviceOperationKind.Connect;

            this.logger?.Debug(joinable
                ? $"Connect for {deviceAddress:X12} joining the one already running (claim {holder.Sequence})"
                : $"{kind} for {deviceAddress:X12} waiting for the {holder.Kind} already running (claim {holder.Sequence})");

            // A claim that has been held this long is no longer doing anything, so it must not
            // be waited for forever.
            DateTime holderDeadlineUtc = holder.StartedUtc.AddMilliseconds(this.heldTooLongMs);
            // Whichever comes first: a holder started 100 s ago with 150000 ms allowed gives a
            // holder deadline 50 s away, so a 150 s overall wait is cut to 50 s.
            DateTime waitUntilUtc = holderDeadlineUtc < deadlineUtc ? holderDeadlineUtc : deadlineUtc;

            // True or false is the holder's own result and null means the wait ran out; a
            // cancelled token throws from inside.
            bool? holderResult = await this.AwaitHolderAsync(holder, waitUntilUtc, cancellationToken).ConfigureAwait(false);

            // A joined connect that failed falls through, so this caller goes on to make its own
            // attempt.
            if (joinable && holderResult == true)
            {
                this.logger?.Info($"Connect for {deviceAddress:X12} took the result of the connect already running rather than making a second one");
                return true;
            }

            // Checked after the wait, so once the overall deadline has passed no new claim is
            // tried, even if the holder just finished.
            if (DateTime.UtcNow >= deadlineUtc)
            {
                // Reporting a failure here is what gets the caller to call again once the address
                // has stopped being busy.
                this.logger?.Error($"{kind} for {deviceAddress:X12} gave up waiting for the operation holding it - reporting a failure for the caller to retry");
                return false;
            }

            // Null here means the holder reached heldTooLongMs, so this sweep removes it and the
            // next round can claim the address.
            if (holderResult == null)
            {
                this.SweepStuckClaims();
            }

            // Whatever held it has gone - loop and claim it ourselves.
        }
    }

    private async Task<bool> RunHeldAsync(Claim claim, Func<CancellationToken, Task<bool>> work, CancellationToken cancellationToken)
    {
        HashSet<ulong>? heldBeforeMe = this.heldByFlow.Value;
        // A fresh copy, so the set seen by the caller and by sibling flows is never changed.
        HashSet<ulong> heldNow = heldBeforeMe == null ? new() : new HashSet<ulong>(heldBeforeMe);
        heldNow.Add(claim.Address);
        this.heldByFlow.Value = heldNow;

        // Stays false if work throws, so waiters see a failure rather than a fault.
        bool result = false;
        // Linked so that either the caller's token or SweepStuckClaims can cancel the work.
        claim.Cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        try
        {
            result = await work(claim.Cancellation.Token).ConfigureAwait(false);
            return result;
        }
        finally
        {
            // The only place an address is released, so no error path can leave it taken.
            this.Release(claim, result);
            this.heldByFlow.Value = heldBeforeMe;
            CancellationTokenSource cts = claim.Cancellation;
            claim.Cancellation = null;
            cts?.Dispose();
        }
    }

    private void Release(Claim claim, bool result)
    {
        lock (this.claimLock)
        {
            // The sweep may already have taken it back - dropping someone else's claim would
            // stop the address being guarded at all.
            if (this.claims.TryGetValue(claim.Address, out Claim? current) && ReferenceEquals(current, claim))
            {
                this.claims.Remove(claim.Address);
            }
        }

        // TrySetResult because a sweep may already have completed it with false, and the first
        // result wins; continuations run asynchronously, off this thread.
        claim.Completion.TrySetResult(result);
    }

    // Waits for whatever claim is ahead of us to finish, but only until the deadline - a claim
    // that never gets there must not hold this task forever. Null means the wait ran out rather
    // than the claim finishing.
    private async Task<bool?> AwaitHolderAsync(Claim holder, DateTime deadlineUtc, CancellationToken cancellationToken)
    {
        double remainingMs = (deadlineUtc - DateTime.UtcNow).TotalMilliseconds;

        if (remainingMs <= 0)
        {
            return holder.Completion.Task.IsCompleted
                ? await holder.Completion.Task.ConfigureAwait(false)
                : null;
        }

        Task<bool> holderTask = holder.Completion.Task;

        using (CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
        {
            // The delay shares the linked token, so it ends on caller cancellation and can be
            // stopped once the holder wins.
            Task delay = Task.Delay(TimeSpan.FromMilliseconds(remainingMs), linked.Token);
            Task first = await Task.WhenAny(holderTask, delay).ConfigureAwait(false);
            linked.Cancel();

            if (!ReferenceEquals(first, holderTask))
            {
                // The delay ended through cancellation rather than time, so throw instead of
                // reporting a timeout.
                cancellationToken.ThrowIfCancellationRequested();
                return null;
            }
        }

        // Completion is only ever set with TrySetResult, so this await returns a bool and does not
        // throw.
        return await holderTask.ConfigureAwait(false);
    }

    private void SweepStuckClaims()
    {
        List<Claim>? stuck = null;
        DateTime now = DateTime.UtcNow;

        // Stuck claims are found and removed under the lock, but cancelled and completed outside
        // it, so cancellation callbacks never run while claimLock is held.
        lock (this.claimLock)
        {
            foreach (KeyValuePair<ulong, Claim> kvp in this.claims)
            {
                // A claim started 151 s ago with heldTooLongMs 150000 gives 151000 >= 150000, so
                // it is stuck.
                if ((now - kvp.Value.StartedUtc).TotalMilliseconds >= this.heldTooLongMs)
                {
                    stuck ??= [];
                    stuck.Add(kvp.Value);
                }
            }

            if (stuck != null)
            {
                foreach (Claim claim in stuck)
                {
                    this.claims.Remove(claim.Address);
                }
            }
        }

        if (stuck == null)
        {
            return;
        }

        foreach (Claim claim in stuck)
        {
            this.logger?.Error($"{claim.Kind} for {claim.Address:X12} has held the address for {(now - claim.StartedUtc).TotalSeconds:F0}s and is treated as stuck - cancelling it and freeing the address so the card can be reached again (claim {claim.Sequence})");

            try
            {
                claim.Cancellation?.Cancel();
            }
            catch (Exception ex)
            {
                this.logger?.Debug("SweepStuckClaims cancel " + ex.Message);
            }

            // Wakes waiters with false; the work's own Release later finds a different claim or
            // none stored and leaves the dictionary alone.
            claim.Completion.TrySetResult(false);
        }
    }

    private sealed class Claim
    {
        public Claim(ulong address, DeviceOperationKind kind, int sequence)
        {
            this.Address = address;
            this.Kind = kind;
            this.Sequence = sequence;
            // Start time is taken at creation, under claimLock, and is the basis of both the sweep
            // and each waiter's holder deadline.
            this.StartedUtc = DateTime.UtcNow;
            this.Completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public ulong Address { get; private set; }

        public DeviceOperationKind Kind { get; private set; }

        public int Sequence { get; private set; }

        public DateTime StartedUtc { get; private set; }

        public TaskCompletionSource<bool> Completion { get; private set; }

        /// <summary>
        /// Handed to the operation so it can be cancelled when it has been held for too long.
        /// </summary>
        public CancellationTokenSource? Cancellation { get; set; }
    }
}
