/*
 * Exercises the sign-in, refresh-token and security-stamp parts of the user service base classes
 * through two thin subclasses. MemberService wraps protected members of BaseUserService<long,
 * Member> in public methods and overrides UpdateBySignInAsync to record the failure count at each
 * save. AccountService does the same for the base with a single type argument. Each test passes a
 * ClaimsServiceContext, so the identity, properties and refresh-token function given to GetToken
 * can be examined afterwards.
 */
using System.Net.Http.Headers;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.IdentityModel.Tokens;
using VelraTro.Model;
using Xunit;

namespace VelraTro.Services.Tests;

public class MemberService : BaseUserService<long, Member>
{
    public MemberService(IServiceContext context) : base(context, null)
    {
    }

    /// <summary>
    /// AccessFailedCount of each user saved through UpdateBySignInAsync.
    /// </summary>
    public List<int> Saved { get; } = new();

    public Task<TokenResponse> SignIn(Member user, string accountType) => SignInAsync<TokenResponse>(user, accountType);
    public Task<TokenResponse> SignIn(Member user, string password, string accountType) => SignInAsync<TokenResponse>(user, password, accountType);
    /// <summary>
    /// MakeRefreshToken and ReadRefreshToken let tests turn a user key into a token and back again.
    /// </summary>
    public Task<string> MakeRefreshToken(long id, string accountType) => GetRefreshTokenAsync(new UserKey<long> { Id = id, AccocuntType = accountType });
    public Task<UserKey<long>> ReadRefreshToken(string refreshToken) => GetUserKeyByRefreshTokenAsync(refreshToken);
    public bool RefreshStamp(string securityStamp) => RefreshSecurityStamp(securityStamp);

    /// <summary>
    /// Replaces the base save step: it stores the failure count as it stands at save time instead
    /// of persisting the user. The cast assumes TUserData is Member and throws InvalidCastException
    /// for any other type.
    /// </summary>
    protected override Task<bool> UpdateBySignInAsync<TUserData>(TUserData user, CancellationToken cancellationToken = default)
    {
        Saved.Add(((Member)(object)user).AccessFailedCount);
        return Task.FromResult(true);
    }
}

public class AccountService : BaseUserService<long>
{
    public AccountService(IServiceContext context) : base(context)
    {
    }

    /// <summary>
    /// Signs in any object, not only a Member, with the account type passed as an argument.
    /// </summary>
    public Task<TokenResponse> SignIn(object user, string accountType) => SignInAsync<object, TokenResponse>(user, accountType);
    public Task<UserKey<long>> ReadRefreshToken(string refreshToken) => GetUserKeyByRefreshTokenAsync(refreshToken);
}

public class UserServiceTests
{
    [Fact]
    public async Task Signing_in_resets_failures_and_hands_identity_and_refresh_token_maker_to_the_context()
    {
        var context = new ClaimsServiceContext();
        var service = new MemberService(context);
        var member = new Member { Id = 42, AccessFailedCount = 3 };

        // After sign-in, the member's failures go from 3 to 0 and a login time is set. Saved shows
        // a single save carrying the reset count.
        Assert.NotNull(await service.SignIn(member, "MEMBER"));

        Assert.Equal(0, member.AccessFailedCount);
        Assert.NotEqual(default, member.LastLoginDate);
        Assert.Equal(new[] { 0 }, service.Saved);
        var (identity, properties, refreshToken) = context.Token;
        Assert.Equal("42", identity.FindFirst(ClaimTypes.NameIdentifier).Value);
        Assert.Equal("MEMBER", identity.FindFirst(ClaimNames.AccountType).Value);
        Assert.Equal(("MEMBER", "42"), (properties.Items["roleId"], properties.Items["userId"]));
        // The captured refresh-token function, given the user id as text, yields a token that
        // reads back to the same id and account type.
        var key = await service.ReadRefreshToken(refreshToken("42"));
        Assert.Equal((42L, "MEMBER"), (key.Id, key.AccocuntType));
    }

    [Fact]
    public async Task Account_user_service_signs_in_with_an_account_type()
    {
        var context = new ClaimsServiceContext();
        var service = new AccountService(context);

        Assert.NotNull(await service.SignIn(new Member { Id = 5, AccessFailedCount = 2 }, "EMPLOYEE"));

        var (identity, properties, refreshToken) = context.Token;
        Assert.Equal("5", identity.FindFirst(ClaimTypes.NameIdentifier).Value);
        Assert.Equal(("EMPLOYEE", "5"), (properties.Items["roleId"], properties.Items["userId"]));
        var key = await service.ReadRefreshToken(refreshToken("5"));
        Assert.Equal((5L, "EMPLOYEE"), (key.Id, key.AccocuntType));
    }

    [Fact]
    public async Task Password_sign_in_counts_failures_and_refuses_at_five()
    {
        var service = new MemberService(new ClaimsServiceContext());
        var member = new Member { Id = 7 };
        member.PasswordHash = new PasswordHasher<Member>().HashPassword(member, "secret");

        // A successful sign-in saves a count of 0. A wrong password then returns null, raises the
        // count to 1 and saves again, so Saved holds 0 and then 1.
        Assert.NotNull(await service.SignIn(member, "secret", "MEMBER"));
        Assert.Null(await service.SignIn(member, "wrong", "MEMBER"));
        Assert.Equal(1, member.AccessFailedCount);
        Assert.Equal(new[] { 0, 1 }, service.Saved);

        // At five failures even the right password is refused, and the count stays at 5.
        member.AccessFailedCount = 5;
        Assert.Null(await service.SignIn(member, "secret", "MEMBER"));
        Assert.Equal(5, member.AccessFailedCount);
    }

    [Fact]
    public async Task Refresh_tokens_read_back_to_the_same_user_key_for_every_account_type()
    {
        var service = new MemberService(new ClaimsServiceContext());

        foreach (var accountType in new[] { "MEMBER", "EMPLOYEE", "SENESCHAL", "STORE", "MERCHANT", "ENTERPRISE", "AGENT", "PLATFORM_ACCOUNT" })
        {
            var key = await service.ReadRefreshToken(await service.MakeRefreshToken(123456789, accountType));
            Assert.Equal((123456789L, accountType), (key.Id, key.AccocuntType));
        }

        // Two tokens for the same key differ. An account type outside the list above reads back
        // with an empty account type but the correct id.
        Assert.NotEqual(await service.MakeRefreshToken(1, "MERCHANT"), await service.MakeRefreshToken(1, "MERCHANT"));
        var unknown = await service.ReadRefreshToken(await service.MakeRefreshToken(9, "VISITOR"));
        Assert.Equal((9L, string.Empty), (unknown.Id, unknown.AccocuntType));
    }

    [Fact]
    public void RefreshSecurityStamp_replaces_the_stamp_of_the_ticket_under_the_bearer_token()
    {
        var store = new TicketStore();
        var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, "42"), new Claim(ClaimNames.SecurityStamp, "old") }, "Bearer");
        store.Tickets["abc"] = new AuthenticationTicket(new ClaimsPrincipal(identity), "Bearer");
        var context = new ClaimsServiceContext(new ServiceCollection().AddSingleton<ISecurityToken>(store).BuildServiceProvider());
        context.Claims[ClaimTypes.NameIdentifier] = "42";
        var service = new MemberService(context);

        // Without an Authentication header there is no bearer token to look up, so the refresh
        // reports false.
        Assert.False(service.RefreshStamp("new"));

        context.Authentication = new AuthenticationHeaderValue("Bearer", "abc");
        // With the bearer token pointing at the stored ticket, the stamp claim is replaced.
        // Exactly one stamp claim remains, it holds the new value, and the user id claim is
        // unchanged.
        Assert.True(service.RefreshStamp("new"));
        var stamps = store.Tickets["abc"].Principal.FindAll(ClaimNames.SecurityStamp).Select(c => c.Value);
        Assert.Equal(new[] { "new" }, stamps);
        Assert.Equal("42", store.Tickets["abc"].Principal.FindFirst(ClaimTypes.NameIdentifier).Value);
    }
}
