/*
 * Declares the public CommonSettingFacade class in CommonSettingBL, which has no members.
 */
using CommonXDAO;
using Core;
using static Core.BaseDAO;
using Definition;


namespace CommonSettingBL
{
    public class CommonSettingFacade
    {
    }
}
