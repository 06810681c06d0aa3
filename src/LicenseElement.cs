/*
 * Holds a signed license as an XML element, with typed getters and setters over its tags and
 * attributes. ValidateLicense moves the base64 signature out of the element and verifies an RSA
 * signature over the element's own remaining text. It then rejects an expired trial, and then a
 * license issued no later than the assembly's build date. Only the first failing check is
 * reported.
 */
using System;
using System.Text;

using Matrix.Attributes;
using Matrix.License;
using Matrix.Util;
using Matrix.Xml;

/// <summary>
/// Represents a license as an XML structure 
/// </summary>
internal sealed class LicenseElement : XmppXElement
{
    /// <summary>
    /// Cached on the first ValidateLicense call, because that call also removes the tag the
    /// signature came from.
    /// </summary>
    private byte[] signature;

    public int GetHashMode()
    {
        return this.GetAttributeInt(StringLookup.smethod_1(674358910));
    }

    public void SetHashMode(int value)
    {
        this.SetAttribute(StringLookup.smethod_1(674358910), value);
    }

    /// <summary>
    /// Gets the product this license is issued for.
    /// </summary>
    public ProductKind GetProduct()
    {
        return GetTagEnum<ProductKind>(StringLookup.smethod_1(674358888));
    }

    public void SetProduct(ProductKind product)
    {
        SetTag(StringLookup.smethod_1(674358888), product.ToString());
    }

    public int GetLimit()
    {
        return GetTagInt(StringLookup.smethod_1(674358808));
    }

    public void SetLimit(int value)
    {
        SetTag(StringLookup.smethod_1(674358808), value);
    }

    public ModuleElement GetLicensedModule()
    {
        return Element<ModuleElement>();
    }

    public void SetLicensedModule(ModuleElement module)
    {
        this.Replace(module);
    }

    /// <summary>
    /// Gets the license issue date
    /// </summary>
    public DateTime GetIssueDate()
    {
        return method_0(StringLookup.smethod_1(674358793));
    }

    public void SetIssueDate(DateTime value)
    {
        method_5(StringLookup.smethod_1(674358793), value);
    }

    /// <summary>
    /// Returns whether this license has an expiration date
    /// </summary>
    public bool IsTrial()
    {
        return GetTagBool(StringLookup.smethod_1(674358834));
    }

    /// <summary>
    /// Gets the expiration date of this license.
    /// </summary>
    public DateTime GetExpiryDate()
    {
        return method_0(StringLookup.smethod_1(674358829));
    }

    public void SetExpiryDate(DateTime value)
    {
        method_5(StringLookup.smethod_1(674358829), value);
    }

    /// <summary>
    /// Gets the digital signature for this license
    /// </summary>
    public byte[] GetLicenseBytes()
    {
        byte[] result = null;
        string tag = GetTag(StringLookup.smethod_1(674359760));
        // A missing tag or text that is not valid base64 makes the conversion throw; the exception
        // is swallowed and null is returned.
        try
        {
            byte[] array = Convert.FromBase64String(tag);
            result = array;
        }
        catch (Exception)
        {
        }

        return result;
    }

    public void SetLicenseBytes(byte[] value)
    {
        string str = Convert.ToBase64String(value);
        SetTag(StringLookup.smethod_1(674359760), str);
    }

    /// <summary>
    /// Validates this license
    /// </summary>
    public LicenseError ValidateLicense()
    {
        RsaAlgorithm rsassaPKCS = new RsaCryptoProvider();

        try
        {
            rsassaPKCS.FromXmlString(StringLookup.smethod_1(674359744));
            // Removing the tag makes ToString(false) below serialize only the signed content, and
            // the cached copy lets a second call verify even though the tag is gone.
            if (this.signature == null)
            {
                this.signature = this.GetLicenseBytes();
                this.RemoveTag(StringLookup.smethod_1(674359760));
            }

            if (this.signature == null)
                return LicenseError.InvalidSignature;

            byte[] bytes = Encoding.UTF8.GetBytes(this.ToString(false));
            byte[] array2 = Hash.Md5HashBytes(bytes);
            bool flag;
            // Hash mode 0 verifies the raw UTF-8 bytes; any other value verifies their MD5 digest
            // instead.
            if (this.GetHashMode() == 0)
                flag = rsassaPKCS.vmethod_5(bytes, this.signature);
            else
                flag = rsassaPKCS.vmethod_5(array2, this.signature);

            if (!flag)
                return LicenseError.InvalidSignature;
            // Expiry counts only for trial licenses, and the order of these checks decides which
            // error is returned when several apply.
            if (this.IsTrial() && !this.HasNotExpired())
                return LicenseError.EvaluationExpired;
            if (!this.IsIssuedAfterBuild())
                return LicenseError.UpdateExpired;
        }
        finally
        {
            ((IDisposable)rsassaPKCS).Dispose();
        }

        return LicenseError.None;
    }

    internal bool IsIssuedAfterBuild()
    {
        // The issue date must be strictly later; with no AssemblyDate the build date is
        // DateTime.MinValue, so any later issue date passes.
        return this.GetIssueDate() > this.GetBuildDate();
    }

    internal bool HasNotExpired()
    {
        // Compared with local time, so the result depends on the machine's clock and time zone.
        return this.GetExpiryDate() > DateTime.Now;
    }

    internal DateTime GetBuildDate()
    {
        object[] customAttributes = typeof(LicenseElement).Assembly.GetCustomAttributes(typeof(AssemblyDate), false);
        // Zero or several AssemblyDate attributes both yield DateTime.MinValue.
        if (customAttributes.Length == 1)
        {
            AssemblyDate assemblyDate = (AssemblyDate)customAttributes[0];
            return assemblyDate.Date;
        }
        else
        {
            return DateTime.MinValue;
        }
    }
}
