namespace Zenlelio.WELVIREL.NGPS.Data.PageStatus
{
    /// <summary>
    /// The status of a report page.
    /// </summary>
    public class PageStatus
    {
        /// <summary>
        /// Creates a new instance of <see cref="PageStatus"/>.
        /// </summary>
        public PageStatus()
        {
            // Every count and percentage keeps its default of 0, so this equals a status built
            // with the None flag and all-zero arguments.
            Flag = PageStatusFlag.None;
        }

        /// <summary>
        /// Creates a new instance of <see cref="PageStatus"/>
        /// <param name="flag">Special status flag of page.</param>
        /// <param name="characteristicCount">Characteristic within this page.</param>
        /// <param name="characteristicWarnings">Characteristics within this page having warnings.</param>
        /// <param name="characteristicErrors">Characteristics within this page having errors.</param>
        /// <param name="characteristicUnmeasured">Characteristics within this page that are <c>Unmeasured</c></param>
        /// <param name="parentCharacteristicCount">Parent characteristic within this page.</param>
        /// <param name="parentCharacteristicWarnigs">Parent characteristics within this page having warnings.</param>
        /// <param name="parentCharacteristicErrors">Parent characteristics within this page having errors.</param>
        /// <param name="valueCount">TAV's within this page.</param>
        /// <param name="valueWarnings">TAV's within this page having warnings.</param>
        /// <param name="valueErrors">TAV's within this page having errors.</param>
        /// </summary>
        /// <remarks>Percentages are calculated using the provided argument values</remarks>
        public PageStatus(PageStatusFlag flag, int characteristicCount, int characteristicWarnings, int characteristicErrors, int characteristicUnmeasured,
            int parentCharacteristicCount, int parentCharacteristicWarnigs, int parentCharacteristicErrors,
            int valueCount, int valueWarnings, int valueErrors)
        {
            Flag = flag;

            //Characteristic status details
            CharacteristicCountOK = characteristicCount - characteristicWarnings - characteristicErrors;
            // No inputs are checked. If warnings plus errors exceed the count, the OK count and
            // its share come out negative.
            CharacteristicCountWarning = characteristicWarnings;
            CharacteristicCountError = characteristicErrors;
            CharacteristicCountAll = characteristicCount;
            // Unmeasured is stored and compared but not subtracted when working out the OK count.
            // It has no share of its own either. Unmeasured characteristics land in OK unless the
            // caller already counts them in warnings or errors.
            CharacteristicCountUnmeasured = characteristicUnmeasured;

            // With a zero count the percentages keep their default of 0 instead of becoming NaN
            // from 0/0.0. For example, 10 characteristics with 2 warnings and 1 error give 7 OK
            // and shares of 0.7, 0.2 and 0.1. These are fractions from 0 to 1, not values from 0
            // to 100.
            if (characteristicCount > 0)
            {
                // The cast to double prevents integer division, which would turn every share below
                // the whole into 0.
                CharacteristicPercentOK = CharacteristicCountOK / (double)characteristicCount;
                CharacteristicPercentWarning = CharacteristicCountWarning / (double)characteristicCount;
                CharacteristicPercentError = CharacteristicCountError / (double)characteristicCount;
            }

            //Parent Characteristic status details
            ParentCharacteristicCountOK = parentCharacteristicCount - parentCharacteristicWarnigs - parentCharacteristicErrors;
            ParentCharacteristicCountWarning = parentCharacteristicWarnigs;
            ParentCharacteristicCountError = parentCharacteristicErrors;
            ParentCharacteristicCountAll = parentCharacteristicCount;

            if (parentCharacteristicCount > 0)
            {
                // The parent shares are divided by the parent count, not by the total
                // characteristic count.
                ParentCharacteristicPercentOK = ParentCharacteristicCountOK / (double)parentCharacteristicCount;
                ParentCharacteristicPercentWarning = ParentCharacteristicCountWarning / (double)parentCharacteristicCount;
                ParentCharacteristicPercentError = ParentCharacteristicCountError / (double)parentCharacteristicCount;
            }

            //Value details
            ValueCountOK = valueCount - valueWarnings - valueErrors;
            ValueCountWarning = valueWarnings;
            ValueCountError = valueErrors;
            ValueCountAll = valueCount;

            if (valueCount > 0)
            {
                // The same rule holds here: the value shares stay 0 when valueCount is 0.
                ValuePercentOK = ValueCountOK / (double)valueCount;
                ValuePercentWarning = ValueCountWarning / (double)valueCount;
                ValuePercentError = ValueCountError / (double)valueCount;
            }
        }
        /// <summary>
        /// Special status flag of page.
        /// </summary>
        public PageStatusFlag Flag { get; }

        #region Characteristic status values

        /// <summary>
        /// Characteristics within the page that have no warnings or error values.
        /// </summary>
        public int CharacteristicCountOK { get; }

        /// <summary>
        /// Percent of OK Measurement characteristics to total measurement characteristic count.
        /// </summary>
        public double CharacteristicPercentOK { get; }

        /// <summary>
        /// Parent Characteristics within the page that have no warnings or error values.
        /// </summary>
        public int ParentCharacteristicCountOK { get; }

        /// <summary>
        /// Percent of OK Measurement parent characteristics to total measurement characteristic count.
        /// </summary>
        public double ParentCharacteristicPercentOK { get; }

        /// <summary>
        /// Characteristics within the page that have warning values, but no error values.
        /// </summary>
        public int CharacteristicCountWarning { get; }

        /// <summary>
        /// Percent of warning Measurement characteristics to total measurement characteristic count.
        /// </summary>
        public double CharacteristicPercentWarning { get; }

        /// <summary>
        /// Parent Characteristics within the page that have warning values, but no error values.
        /// </summary>
        public int ParentCharacteristicCountWarning { get; }

        /// <summary>
        /// Percent of warning Measurement parent characteristics to total measurement characteristic count.
        /// </summary>
        public double ParentCharacteristicPercentWarning { get; }

        /// <summary>
        /// Characteristics within the page that have error values.
        /// </summary>
        public int CharacteristicCountError { get; }

        /// <summary>
        /// Percent of Measurement characteristics with error statuses to total measurement characteristic count.
        /// </summary>
        public double CharacteristicPercentError { get; }

        /// <summary>
        /// Parent Characteristics within the page that have error values.
        /// </summary>
        public int ParentCharacteristicCountError { get; }

        /// <summary>
        /// Percent of Measurement parent characteristics with error statuses to total measurement characteristic count.
        /// </summary>
        public double ParentCharacteristicPercentError { get; }

        #endregion

        #region Characteristic counts

        /// <summary>
        /// All characteristics within the page.
        /// </summary>
        public int CharacteristicCountAll { get; }

        /// <summary>
        /// All parent characteristics within the page.
        /// </summary>
        public int ParentCharacteristicCountAll { get; }

        /// <summary>
        /// All unmeasured characteristics within the page.
        /// </summary>
        public int CharacteristicCountUnmeasured { get; }

        #endregion

        #region Value statuses

        /// <summary>
        /// TAV's within the page that have no warnings or error values.
        /// </summary>
        public int ValueCountOK { get; }

        /// <summary>
        /// Percent of TAV's that have no warnings or error values to total TAV count.
        /// </summary>
        public double ValuePercentOK { get; }

        /// <summary>
        /// TAV's within the page that have warning values, but no error values.
        /// </summary>
        public int ValueCountWarning { get; }

        /// <summary>
        /// Percent of TAV's that have warning values, but no error values to total TAV count.
        /// </summary>
        public double ValuePercentWarning { get; }

        /// <summary>
        /// TAV's within the page that have error values..
        /// </summary>
        public int ValueCountError { get; }

        /// <summary>
        /// Percent of TAV's that have error values to total TAV count.
        /// </summary>
        public double ValuePercentError { get; }

        /// <summary>
        /// All TAV's within the page.
        /// </summary>
        public int ValueCountAll { get; }
        #endregion

        #region Equality

        /// <summary>
        /// The two-argument call resolves to the static object.Equals. It returns true for two
        /// nulls or the same reference and false when only one side is null. Otherwise it calls the
        /// virtual Equals, so neither operator needs its own null check.
        /// </summary>
        public static bool operator ==(PageStatus p1, PageStatus p2) => Equals(p1, p2);

        public static bool operator !=(PageStatus p1, PageStatus p2) => !Equals(p1, p2);

        /// <summary>
        /// A null or an object of another type turns into null here, and Equals(PageStatus) then
        /// returns false.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as PageStatus);

        /// <summary>
        /// Only the flag and the raw counts are compared. The OK counts and all percentages are
        /// derived from them in the constructor, so they match whenever these counts match.
        /// </summary>
        public bool Equals(PageStatus other) =>
            !ReferenceEquals(other, null) &&
            Flag == other.Flag &&
            CharacteristicCountAll == other.CharacteristicCountAll &&
            CharacteristicCountWarning == other.CharacteristicCountWarning &&
            CharacteristicCountError == other.CharacteristicCountError &&
            CharacteristicCountUnmeasured == other.CharacteristicCountUnmeasured &&
            ParentCharacteristicCountAll == other.ParentCharacteristicCountAll &&
            ParentCharacteristicCountWarning == other.ParentCharacteristicCountWarning &&
            ParentCharacteristicCountError == other.ParentCharacteristicCountError &&
            ValueCountAll == other.ValueCountAll &&
            ValueCountWarning == other.ValueCountWarning &&
            ValueCountError == other.ValueCountError;

        /// <summary>
        /// Only a subset of the fields that Equals compares goes into the hash, and the parent
        /// counts are left out. Equal statuses therefore still hash alike. Because XOR is
        /// order-free, statuses that merely swap two values between these fields get the same hash.
        /// </summary>
        public override int GetHashCode() =>
            Flag.GetHashCode() ^
            CharacteristicCountAll.GetHashCode() ^
            CharacteristicCountWarning.GetHashCode() ^
            CharacteristicCountError.GetHashCode() ^
            CharacteristicCountUnmeasured.GetHashCode() ^
            ValueCountAll.GetHashCode() ^
            ValueCountWarning.GetHashCode() ^
            ValueCountError.GetHashCode();

        #endregion
    }
}
