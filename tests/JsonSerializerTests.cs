/*
 * Checks Evvavo's ToJson and JsonDeserialize extensions. A License must round-trip, and a
 * ResponseApi must give its Data back as a License array. A foreign $type must be refused.
 * Malformed JSON, or an object where a list is expected, must throw an Exception whose message
 * starts with "Can't deserialize".
 */
using System;
using Evvavo;
using Evvavo.Data;
using Xunit;

public class JsonSerializerTests
{
    [Fact]
    public void DataRoundTripsThroughJsonAndBadJsonIsReported()
    {
        var license = new License { Email = "a@b.c", ExpiresAt = new DateTime(2030, 1, 2), Code = Edition.Business };

        var json = license.ToJson();
        Assert.DoesNotContain("FirstName", json);

        var back = json.JsonDeserialize<License>();
        // Key was never set, so it must come back null.
        Assert.Equal(("a@b.c", license.ExpiresAt, Edition.Business, null), (back.Email, back.ExpiresAt, back.Code, back.Key));
        Assert.Equal("a@b.c", Assert.Single($"[{json}]".JsonDeserializeList<License>()).Email);

        var response = new ResponseApi { Data = new[] { license } }.ToJson().JsonDeserialize<ResponseApi>();
        Assert.Equal("a@b.c", Assert.Single(Assert.IsType<License[]>(response.Data)).Email);
        // A $type naming a class outside what ResponseApi expects must raise the wrapped error
        // instead of building that object.
        Assert.StartsWith("Can't deserialize", Assert.Throws<Exception>(() =>
            "{\"Data\":{\"$type\":\"System.Text.StringBuilder, System.Private.CoreLib\"}}".JsonDeserialize<ResponseApi>()).Message);

        var error = Assert.Throws<Exception>(() => "{ not json".JsonDeserialize<License>());
        Assert.StartsWith("Can't deserialize Evvavo.Data.License json.", error.Message);
        Assert.StartsWith("Can't deserialize", Assert.Throws<Exception>(() => "{}".JsonDeserializeList<License>()).Message);
    }
}
