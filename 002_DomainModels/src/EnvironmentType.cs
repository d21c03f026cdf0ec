/*
 * Byte-backed environment kinds numbered from 1, so the default value 0 names none.
 */
namespace Domain.Models
{
    public enum EnvironmentType : byte
    {
        Dev = 1,
        Alpha = 2,
        QA = 3,
        PROD = 4
    }
}
