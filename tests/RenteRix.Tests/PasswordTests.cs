/*
 * Checks PasswordManager on a fresh database: no hash exists at first, setting a password makes it
 * verifiable, the stored value differs from the plain text, and a change needs the current
 * password.
 */
using RenteRix.Services;
using Xunit;

namespace RenteRix.Tests;

public class PasswordTests : DatabaseTestBase
{
    [Fact]
    public void FirstRunSetsThePasswordAndLoginVerifiesIt()
    {
        var passwords = new PasswordManager(Db);
        Assert.False(passwords.IsPasswordSet());

        passwords.SetInitialPassword("crusty1");

        Assert.True(passwords.IsPasswordSet());
        Assert.True(passwords.VerifyPassword("crusty1"));
        Assert.False(passwords.VerifyPassword("crusty2"));
        Assert.NotEqual("crusty1", Db.GetPasswordHash());
    }

    [Fact]
    public void ChangePasswordNeedsTheCurrentOne()
    {
        var passwords = new PasswordManager(Db);
        passwords.SetInitialPassword("old-pass");

        // A wrong current password makes ChangePassword return false and leaves the old password
        // working.
        Assert.False(passwords.ChangePassword("wrong", "new-pass"));
        Assert.True(passwords.VerifyPassword("old-pass"));

        Assert.True(passwords.ChangePassword("old-pass", "new-pass"));
        Assert.True(passwords.VerifyPassword("new-pass"));
        Assert.False(passwords.VerifyPassword("old-pass"));
    }
}
